using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Localization;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Travel;
using HarmonyLib;
using Splatform;
using CruciblePlugin = ZalraRia.Cyribex.Crucible.Plugin;

namespace ZalraRia.Threshold.Runtime.Portals;

/// <summary>
///     Everything that changes a portal's access mode, owner, hub name or tag.
///     <para>
///         An edit goes to the authoritative host over Crucible and is decided
///         there. The tag is written through the game's own fields or its
///         <c>RPC_SetTag</c>; the module's own fields are written by the portal's
///         owner, or sent to it from the server.
///     </para>
/// </summary>
public static class ThresholdPortalEdits
{
    /// <summary>
    ///     The edit operation's Crucible identity: every peer registers the same one.
    /// </summary>
    public const string OperationId = "meadworks.threshold.portal";

    // The portal's network view, which the game keeps private.
    private static readonly AccessTools.FieldRef<TeleportWorld, ZNetView> View =
        AccessTools.FieldRefAccess<TeleportWorld, ZNetView>("m_nview");

    /// <summary>
    /// The RPC name must be the same on every peer, since both the sender and the portal's owner
    /// look it up by this string.
    /// </summary>
    private const string FieldsRpc = "threshold.SetFields";

    // The portal's own fields: access mode, owner and hub name.
    private static readonly int ModeHash = PortalFields.ModeKey.GetStableHashCode();
    /// <summary>
    /// These strings are hashed into field keys stored in the world. Changing one means stored
    /// values are no longer found.
    /// </summary>
    private static readonly int OwnerHash = PortalFields.OwnerKey.GetStableHashCode();
    private static readonly int HubHash = PortalFields.HubKey.GetStableHashCode();

    /// <summary>
    ///     Raised by <see cref="Tick"/> once an edit's answer has been drained.
    /// </summary>
    public static Action? Answered { get; set; }

    private static IDisposable? operation;
    private static Task<OperationResult<EditReply>>? pending;

    /// <summary>
    ///     Declares the edit operation. The session only carries what was declared,
    ///     so this is how the edits exist at all.
    /// </summary>
    public static void Initialize(ProductRegistration registration)
    {
        // Every peer registers, but Answer only acts on the host; elsewhere its guards reject the
        // edit.
        operation = CruciblePlugin.Services.Operations.Register(
            registration,
            new OperationDescriptor(OperationId, new Version(1, 0)),
            new Codec(),
            Answer);
    }

    /// <summary>
    ///     Patches the portal: its setup, interaction, hover text and tag changes,
    ///     and the piece's creator.
    /// </summary>
    public static void Patch(Harmony harmony)
    {
        harmony.Patch(AccessTools.Method(typeof(TeleportWorld), "Awake"),
            postfix: new HarmonyMethod(typeof(ThresholdPortalEdits), nameof(AfterAwake)));
        harmony.Patch(
            AccessTools.Method(typeof(TeleportWorld), nameof(TeleportWorld.Interact),
                [typeof(Humanoid), typeof(bool), typeof(bool)]),
            prefix: new HarmonyMethod(typeof(ThresholdPortalEdits), nameof(BeforeInteract)));
        harmony.Patch(AccessTools.Method(typeof(TeleportWorld), nameof(TeleportWorld.GetHoverText)),
            postfix: new HarmonyMethod(typeof(ThresholdPortalEdits), nameof(AfterHoverText)));
        harmony.Patch(AccessTools.Method(typeof(TeleportWorld), nameof(TeleportWorld.SetText), [typeof(string)]),
            prefix: new HarmonyMethod(typeof(ThresholdPortalEdits), nameof(BeforeSetText)));
        // The default access mode and owner are set when a portal's creator is
        // first set.
        harmony.Patch(AccessTools.Method(typeof(Piece), nameof(Piece.SetCreator)),
            prefix: new HarmonyMethod(typeof(ThresholdPortalEdits), nameof(BeforeSetCreator)),
            postfix: new HarmonyMethod(typeof(ThresholdPortalEdits), nameof(AfterSetCreator)));
    }

    // A tag change on a portal whose access mode is in force goes to the host as
    // an edit instead of being written by the game.
    private static bool BeforeSetText(TeleportWorld __instance, string text)
    {
        try
        {
            ThresholdConfig? config = Plugin.Settings;
            if (config is null || !ThresholdModules.PortalRoutingActive())
            {
                return true;
            }

            PortalEntry? entry = ThresholdTravel.EntryOf(__instance);
            if (entry is null ||
                PortalAccessRules.EffectiveMode(entry.Mode,
                    config.Get(ThresholdSettings.Access.AccessModesEnabled)) == AccessMode.Public)
            {
                return true;
            }

            // The edit carries the local platform user ID as the tag author. Returning false keeps
            // the game from writing the tag itself, so the host's decision is the only write.
            Request(PortalEdit.SetTag(entry.Id, text ?? "",
                ((IUser)PlatformManager.DistributionPlatform.LocalUser).PlatformUserID.ToString()));
            return false;
        }
        catch (Exception exception)
        {
            Plugin.Log?.Error("Threshold: tag change check failed, the tag is not changed: " +
                              exception.GetType().Name);
            // On failure the tag is left as it was, rather than falling back to a local write that
            // would bypass the host.
            return false;
        }
    }

    /// <summary>
    /// Records whether the piece had no creator before this call. The postfix cannot tell this
    /// itself, because by then the creator has already been set. This is how a first placement is
    /// told apart from a later SetCreator.
    /// </summary>
    private static void BeforeSetCreator(Piece __instance, out bool __state)
        => __state = __instance != null && __instance.GetCreator() == 0L;

    private static void AfterSetCreator(Piece __instance, long uid, bool __state)
    {
        try
        {
            ThresholdConfig? config = Plugin.Settings;
            if (__instance == null || config is null || !ThresholdModules.PortalRoutingActive())
            {
                return;
            }

            TeleportWorld? portal = __instance.GetComponentInChildren<TeleportWorld>();
            ZNetView? view = __instance.GetComponent<ZNetView>();
            if (portal == null || view == null || !view.IsValid() || !view.IsOwner() ||
                __instance.GetCreator() != uid)
            {
                return;
            }

            // Whether defaults apply is decided from that flag and the stored mode. The NoMode
            // fallback stands for a mode that was never written.
            if (!PortalPlacement.Applies(__state, view.GetZDO().GetInt(ModeHash, PortalFields.NoMode)))
            {
                return;
            }

            PortalWrite? fields = PortalPlacement.Fields(
                config.Get(ThresholdSettings.Access.DefaultAccessMode), uid,
                config.Get(ThresholdSettings.Access.AccessModesEnabled));
            if (fields is null)
            {
                return;
            }

            // A mode or owner that is absent goes in with a false flag, so its placeholder 0 is
            // never written. The hub is never set at placement.
            Apply(view.GetZDO(), fields.Mode.HasValue, fields.Mode.HasValue ? (int)fields.Mode.Value : 0,
                fields.Owner.HasValue, fields.Owner.GetValueOrDefault(), hasHub: false, "");
        }
        catch (Exception exception)
        {
            Plugin.Log?.Warning("Threshold: default access mode on placement: " + exception.GetType().Name);
        }
    }

    /// <summary>
    ///     Asks the authoritative host to change <paramref name="edit"/>'s portal.
    ///     A client never writes the field: the host decides.
    /// </summary>
    public static bool Request(PortalEdit edit)
    {
        // One in flight at a time: the markers are redrawn when it comes back,
        // and a change racing its own answer would redraw them against the
        // wrong value.
        if (pending is not null || !ThresholdModules.PortalRoutingActive())
        {
            return false;
        }

        // There is no cancellation. The task is only polled and drained in Tick, which is also
        // what frees the slot for the next request.
        pending = CruciblePlugin.RequestClient.InvokeAsync<PortalEdit, EditReply>(
            OperationId, edit, CancellationToken.None);
        return true;
    }

    /// <summary>
    ///     Asks for a hub's name through the shared text box, and puts the answer
    ///     through the same request a client sends: the host decides whoever asked.
    /// </summary>
    public static void AskHubName(TeleportWorld portal)
    {
        PortalEntry? entry = ThresholdTravel.EntryOf(portal);
        if (entry is null || TextInput.instance == null)
        {
            return;
        }

        var receiver = new HubNameInput(entry.Id, entry.HubName);
        string title = ThresholdText.Text("picker_hub_name");
        ProductRegistration? registration = Plugin.Source;
        if (registration is null || KitDialogs.Input(registration, title, "", receiver.GetText(),
                receiver.SetText) is null)
        {
            // This falls back to the game's own text box when there is no registration or the
            // dialog could not be shown. Input there is limited to 32 characters.
            TextInput.instance.RequestText(receiver, title, HubRules.MaxNameLength);
        }
    }

    /// <summary>
    ///     Drains the answer, if it came back: redraws the markers and says why a
    ///     request was not honoured.
    /// </summary>
    public static void Tick()
    {
        // Nothing happens until the task completes. A faulted or cancelled task also counts as
        // completed and ends in the no-reply message below.
        if (pending is not { IsCompleted: true } task)
        {
            return;
        }

        // The slot is cleared before anything else, so a throw further down cannot leave Request
        // refusing every later edit.
        pending = null;
        Player? local = Player.m_localPlayer;
        if (task.Status == TaskStatus.RanToCompletion && task.Result.State == OperationState.Completed)
        {
            // The reply is read only after a successful run in the Completed state.
            EditReply reply = task.Result.Reply!;
            if (reply.Refusal != EditRefusal.None && local != null)
            {
                local.Message(MessageHud.MessageType.Center,
                    reply.Refusal == EditRefusal.LimitReached
                        ? ThresholdText.Format(PortalEdits.TextKey(reply.Refusal), reply.Argument)
                        : ThresholdText.Text(PortalEdits.TextKey(reply.Refusal)));
            }
        }
        else if (local != null)
        {
            local.Message(MessageHud.MessageType.Center, ThresholdText.Text("portal_edit_no_reply"));
        }

        // The markers are redrawn after every answer, whether it was honoured, refused or lost, so
        // they return to the stored values.
        ThresholdPortals.RefreshNow();
        Answered?.Invoke();
    }

    /// <summary>Receives a hub name and requests it for the portal.</summary>
    private sealed class HubNameInput(PortalId portal, string current) : TextReceiver
    {
        public string GetText() => current;

        public void SetText(string text) => Request(PortalEdit.SetHub(portal, text));
    }

    /// <summary>
    ///     The authority routine: runs on the host, decides the edit and writes
    ///     what it allows.
    /// </summary>
    private static OperationExecution<EditReply> Answer(AuthorityContext context, PortalEdit edit)
    {
        ZNet net = ZNet.instance;
        ThresholdConfig? config = Plugin.Settings;
        // Inactive here too: the host's configuration may differ from the
        // requester's, and an inactive routing does not accept an edit.
        if (net == null || !net.IsServer() || ZDOMan.instance is null || config is null ||
            !ThresholdModules.ServerActive() ||
            context.Session.Generation != CruciblePlugin.Session.Generation)
        {
            return OperationExecution<EditReply>.Rejected("ThresholdInactive");
        }

        // The host may not have refreshed its portal list since the portal appeared.
        ThresholdPortals.RefreshNow();
        IReadOnlyList<PortalEntry> all = ThresholdPortals.Current;
        PortalEntry? entry = all.FirstOrDefault(p => p.Id.Equals(edit.Portal));
        ZDO? zdoForId = ZDOMan.instance.GetZDO(new ZDOID(edit.Portal.User, edit.Portal.Id));

        Actor(context, net, out long playerId, out bool admin);
        // The entry counts only if its world object still exists. A listed portal whose object is
        // gone is treated as missing.
        var facts = new EditFacts(
            zdoForId is not null ? entry : null,
            all,
            playerId,
            admin,
            zdoForId?.GetLong(ZDOVars.s_creator, 0L) ?? 0L,
            config.Get(ThresholdSettings.Access.AccessModesEnabled),
            config.Get(ThresholdSettings.Hubs.HubEditing),
            config.Get(ThresholdSettings.Hubs.MaxHubs));

        EditOutcome outcome = PortalEdits.Decide(edit, facts);
        // Only an edit that writes marks a decision.
        if (outcome.Allowed && outcome.Writes.Count > 0)
        {
            context.MarkDecisionMade();
            foreach (PortalWrite write in outcome.Writes)
            {
                Write(write);
            }

            ThresholdPortals.RefreshNow();
        }

        return OperationExecution<EditReply>.Success(new EditReply(outcome.Refusal, outcome.Argument));
    }

    private static void Actor(AuthorityContext context, ZNet net, out long playerId, out bool admin)
    {
        // A sender that cannot be identified acts as player 0 and is never an admin.
        playerId = 0;
        admin = false;
        if (context.IsLocal)
        {
            Player? local = Player.m_localPlayer;
            playerId = local != null ? local.GetPlayerID() : 0L;
            admin = net.LocalPlayerIsAdminOrHost();
            return;
        }

        // Only a ready peer from the peer list is trusted here.
        if (!long.TryParse(context.SenderId, NumberStyles.AllowLeadingSign,
                CultureInfo.InvariantCulture, out long senderId))
        {
            return;
        }

        ZNetPeer? peer = net.GetPeer(senderId);
        if (peer is null || !peer.IsReady())
        {
            return;
        }

        // The peer's player ID comes first. Otherwise it is read from the character's object, and
        // it stays 0 if neither is known.
        if (peer.m_playerID != 0L)
        {
            playerId = peer.m_playerID;
        }
        else if (!peer.m_characterID.IsNone())
        {
            ZDO? character = ZDOMan.instance.GetZDO(peer.m_characterID);
            playerId = character?.GetLong(ZDOVars.s_playerID, 0L) ?? 0L;
        }

        string host = peer.m_socket?.GetHostName() ?? "";
        // Admin needs both the context's flag and the peer's host name in the admin list. An empty
        // host name is never admin.
        admin = context.IsAdmin && host.Length > 0 && net.IsAdmin(host);
    }

    // The tag is written into the game's own fields by the owner, or sent to the
    // owner through the game's SetTag RPC. The module's fields are written by the
    // owner, or sent to it through the fields RPC.
    private static void Write(PortalWrite write)
    {
        ZDO? zdo = ZDOMan.instance.GetZDO(new ZDOID(write.Portal.User, write.Portal.Id));
        if (zdo is null)
        {
            return;
        }

        if (write.Tag is not null)
        {
            // The owner, or anyone when there is no owner, writes directly. The stored portal
            // connection is cleared, since it belonged to the old tag.
            if (zdo.IsOwner() || !zdo.HasOwner())
            {
                zdo.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
                zdo.Set(ZDOVars.s_tag, write.Tag);
                zdo.Set(ZDOVars.s_tagauthor, write.TagAuthor ?? "");
            }
            else
            {
                // Otherwise the current owner applies the tag through the game's own RPC.
                ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), zdo.m_uid, "RPC_SetTag",
                    write.Tag, write.TagAuthor ?? "");
            }

            // A tag alone is the whole change.
            if (!write.Mode.HasValue && !write.Owner.HasValue && write.Hub is null)
            {
                return;
            }
        }

        // The module's fields follow the same ownership rule as the tag.
        if (zdo.IsOwner() || !zdo.HasOwner())
        {
            Apply(zdo, write.Mode.HasValue, write.Mode.HasValue ? (int)write.Mode.Value : 0,
                write.Owner.HasValue, write.Owner.GetValueOrDefault(), write.Hub is not null,
                write.Hub ?? "");
            return;
        }

        // The order written here must match the reads in OnFields exactly: a flag, then a value,
        // for each field. Absent values are written as 0 or an empty string so the layout never
        // changes.
        var package = new ZPackage();
        package.Write(write.Mode.HasValue);
        package.Write(write.Mode.HasValue ? (int)write.Mode.Value : 0);
        package.Write(write.Owner.HasValue);
        package.Write(write.Owner.GetValueOrDefault());
        package.Write(write.Hub is not null);
        package.Write(write.Hub ?? "");
        ZRoutedRpc.instance.InvokeRoutedRPC(zdo.GetOwner(), zdo.m_uid, FieldsRpc, package);
    }

    private static void Apply(ZDO zdo, bool hasMode, int mode, bool hasOwner, long owner, bool hasHub, string hub)
    {
        if (hasMode)
        {
            zdo.Set(ModeHash, mode);
        }

        if (hasOwner)
        {
            zdo.Set(OwnerHash, owner);
        }

        if (hasHub)
        {
            // Hub names are normalized on every write, both the direct one and the one arriving by
            // RPC.
            zdo.Set(HubHash, HubRules.NormalizeName(hub));
        }
    }

    // Registers the fields RPC on every portal.
    private static void AfterAwake(TeleportWorld __instance)
    {
        ZNetView? view = __instance != null ? View(__instance) : null;
        if (view == null || !view.IsValid())
        {
            return;
        }

        // Registration happens per network view, so every portal that wakes with a valid view
        // answers the fields RPC.
        view.Register<ZPackage>(FieldsRpc,
            (long sender, ZPackage package) => OnFields(view, sender, package));
    }

    private static void OnFields(ZNetView view, long sender, ZPackage package)
    {
        try
        {
            ZNet net = ZNet.instance;
            // Only a client that owns the portal applies the fields. The server writes directly in
            // Write instead.
            if (net == null || net.IsServer() || package is null || !view.IsValid() || !view.IsOwner())
            {
                return;
            }

            ZNetPeer server = net.GetServerPeer();
            // Fields are accepted from the server's peer only; any other sender is dropped.
            if (server is null || server.m_uid != sender)
            {
                return;
            }

            bool hasMode = package.ReadBool();
            int mode = package.ReadInt();
            bool hasOwner = package.ReadBool();
            long owner = package.ReadLong();
            bool hasHub = package.ReadBool();
            string hub = package.ReadString();
            Apply(view.GetZDO(), hasMode, mode, hasOwner, owner, hasHub, hub);
        }
        catch (Exception exception)
        {
            Plugin.Log?.Warning("Threshold: portal fields from the server rejected: " +
                                exception.GetType().Name);
        }
    }

    // The mode cycle key asks for the next access mode; the tag key on a hub asks
    // for the hub's name.
    private static bool BeforeInteract(TeleportWorld __instance, Humanoid human, bool hold,
        ref bool __result)
    {
        try
        {
            ThresholdConfig? config = Plugin.Settings;
            if (hold || config is null || human is not Player player || player != Player.m_localPlayer ||
                !ThresholdModules.PortalRoutingActive())
            {
                return true;
            }

            bool cycle = config.Shortcut(ThresholdSettings.Picker.ModeCycleKey).IsPressed();
            // If both keys are held, the mode cycle wins and the tag key is ignored.
            bool tags = !cycle && config.Shortcut(ThresholdSettings.Picker.TagEditKey).IsPressed();
            if (!cycle && !tags)
            {
                return true;
            }

            PortalEntry? entry = ThresholdTravel.EntryOf(__instance);
            if (entry is null)
            {
                return true;
            }

            // The tag key on an ordinary portal is the game's own shortcut: it is
            // not this module's to take.
            if (tags && !entry.IsHub)
            {
                return true;
            }

            // The interaction is reported as handled even when ward access is denied below.
            __result = true;
            if (!PrivateArea.CheckAccess(__instance.transform.position, 0f, flash: true, wardCheck: false))
            {
                player.Message(MessageHud.MessageType.Center, "$piece_noaccess");
                return false;
            }

            if (cycle)
            {
                Request(PortalEdit.Cycle(entry.Id));
            }
            else
            {
                AskHubName(__instance);
            }

            // Consumed either way.
            return false;
        }
        catch (Exception exception)
        {
            Plugin.Log?.Error("Threshold: portal interaction failed, the game's runs: " +
                              exception.GetType().Name);
            // After an exception, the game's own Interact runs as if this prefix were absent.
            return true;
        }
    }

    // Adds the hub name, the travel line, the mode and mode key, and the hub's
    // tag key to the game's hover text.
    private static void AfterHoverText(TeleportWorld __instance, ref string __result)
    {
        try
        {
            ThresholdConfig? config = Plugin.Settings;
            if (config is null || !ThresholdModules.PortalRoutingActive())
            {
                return;
            }

            PortalEntry? entry = ThresholdTravel.EntryOf(__instance);
            if (entry is null)
            {
                return;
            }

            var builder = new StringBuilder(__result ?? "");
            if (entry.IsHub)
            {
                builder.Append('\n').Append(ThresholdText.Format("hover_hub", entry.HubName));
            }

            builder.Append('\n').Append(ThresholdText.Text(ThresholdModules.Mode == TeleportMode.TargetTeleport
                ? "hover_target"
                : "hover_walk_in"));

            if (config.Get(ThresholdSettings.Access.AccessModesEnabled))
            {
                builder.Append('\n').Append(ThresholdText.Format("hover_cycle_mode",
                    config.Shortcut(ThresholdSettings.Picker.ModeCycleKey).ToString(),
                    ThresholdText.Text(ThresholdTextKeys.Mode(entry.Mode))));
            }

            if (entry.IsHub)
            {
                builder.Append('\n').Append(ThresholdText.Format("hover_set_tag",
                    config.Shortcut(ThresholdSettings.Picker.TagEditKey).ToString()));
            }

            __result = builder.ToString();
        }
        catch (Exception exception)
        {
            Plugin.Log?.Warning("Threshold: hover text: " + exception.GetType().Name);
        }
    }

    /// <summary>Gives the operation back; the edit's own state is dropped too.</summary>
    public static void Shutdown()
    {
        operation?.Dispose();
        operation = null;
        // An answer still in flight is discarded, and Tick will not report it.
        pending = null;
        Answered = null;
    }

    private sealed class Codec : IOperationCodec<PortalEdit, EditReply>
    {
        public byte[] EncodeRequest(PortalEdit value) => PortalEditCodec.EncodeRequest(value);

        public PortalEdit DecodeRequest(byte[] bytes) => PortalEditCodec.DecodeRequest(bytes);

        public byte[] EncodeReply(EditReply value) => PortalEditCodec.EncodeReply(value);

        public EditReply DecodeReply(byte[] bytes) => PortalEditCodec.DecodeReply(bytes);
    }
}
