using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.SeaGates;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>
/// A Sea Gate Pillar: its pairing with a second pillar, and the gate's name and access mode, which
/// live on the gate's anchor (the older pillar). Use renames the gate, Alt+Use cycles its mode.
/// </summary>
public sealed class SeaGatePillar : MonoBehaviour, Hoverable, Interactable, TextReceiver
{
    public const string PrefabName = "sg_pillar";
    public static readonly int PrefabHash = PrefabName.GetStableHashCode();

    /// <summary>The gate's id, the same on both pillars; 0 while unpaired.</summary>
    public static readonly int GateKey = (ThresholdCore.ZdoPrefix + "seagate.gate").GetStableHashCode();
    public static readonly int PartnerKey = (ThresholdCore.ZdoPrefix + "seagate.partner").GetStableHashCode();
    public static readonly int AnchorKey = (ThresholdCore.ZdoPrefix + "seagate.anchor").GetStableHashCode();
    public static readonly int NameKey = (ThresholdCore.ZdoPrefix + "seagate.name").GetStableHashCode();
    /// <summary>The sides of the gate with water for a ship: bit 1 for side +1, bit 2 for side -1.</summary>
    public static readonly int SidesKey = (ThresholdCore.ZdoPrefix + "seagate.sides").GetStableHashCode();

    private const string RenameRpc = "threshold.SeaGateRename";
    private const string ModeRpc = "threshold.SeaGateMode";
    private const string UnpairRpc = "threshold.SeaGateUnpair";
    private const int NameLimit = 32;

    private static readonly System.Random ids = new();
    private ZNetView view;

    public void Awake()
    {
        view = GetComponent<ZNetView>();
        // A prefab's view has no ZDO: nothing to register or pair.
        if (view == null || !view.IsValid())
            return;
        view.Register<string>(RenameRpc, OnRename);
        view.Register<int>(ModeRpc, OnMode);
        view.Register<long>(UnpairRpc, OnUnpair);
        // A pillar just placed has no creator yet (it is set right after); a loaded one keeps its pairing.
        ZDO zdo = view.GetZDO();
        if (view.IsOwner() && zdo.GetLong(ZDOVars.s_creator, 0L) == 0L && zdo.GetLong(GateKey, 0L) == 0L)
            Pair(zdo);
    }

    /// <summary>Every pillar of the world the ZDOs know.</summary>
    public static IEnumerable<ZDO> All() => ZDOMan.instance == null
        ? Enumerable.Empty<ZDO>()
        : ZDOMan.instance.m_objectsByID.Values.Where(z => z.IsValid() && z.GetPrefab() == PrefabHash).ToList();

    /// <summary>
    /// The pillars in the sectors around a point that hold everything within <paramref name="reach"/>
    /// meters of it: what a per-frame look needs, without walking every ZDO of the world.
    /// </summary>
    public static IEnumerable<ZDO> Near(Vector3 at, float reach)
    {
        var found = new List<ZDO>();
        ZDOMan.instance?.FindSectorObjects(ZoneSystem.GetZone(at),
            new SimulationDistance((int)Math.Ceiling(reach / ZoneSystem.c_ZoneSize), 0, false), found);
        return found.Where(z => z.IsValid() && z.GetPrefab() == PrefabHash);
    }

    /// <summary>The anchor of a paired gate: one ZDO per gate.</summary>
    public static bool IsAnchor(ZDO zdo) => zdo.GetLong(GateKey, 0L) != 0L && zdo.GetBool(AnchorKey);

    /// <summary>The anchors of the paired gates: one ZDO per gate.</summary>
    public static IEnumerable<ZDO> Anchors() => All().Where(IsAnchor);

    public static ZDO Anchor(long gate) => gate == 0L ? null : Anchors().FirstOrDefault(z => z.GetLong(GateKey, 0L) == gate);

    /// <summary>The nearest unpaired pillar within reach of a point, other than <paramref name="self"/>.</summary>
    public static ZDO Candidate(Vector3 at, ZDO self)
    {
        float reach = SeaGateConfig.MaxGateWidth.Value * 2f;
        return Near(at, reach).Where(z => z != self && z.GetLong(GateKey, 0L) == 0L)
            .Select(z => (Zdo: z, Width: ThresholdSeaGatePicker.Flat(z.GetPosition(), at)))
            .Where(c => c.Width <= reach).OrderBy(c => c.Width).Select(c => c.Zdo).FirstOrDefault();
    }

    /// <summary>The gate's line, anchor first.</summary>
    public static GateGeometry Geometry(ZDO anchor) => new(anchor.GetPosition(), anchor.GetVec3(PartnerKey, anchor.GetPosition()));

    /// <summary>The gate's name as the player reads it: its own, or the default word.</summary>
    public static string NameOf(ZDO anchor)
    {
        string name = anchor != null ? anchor.GetString(NameKey, "") : "";
        return name.Length > 0 ? name : global::Localization.instance.Localize(SeaGateWords.DefaultName);
    }

    private void Pair(ZDO zdo)
    {
        Vector3 at = zdo.GetPosition();
        ZDO other = Candidate(at, zdo);
        Player player = Player.m_localPlayer;
        // The ghost check refused every spot that would not pair with the candidate.
        if (other == null || SeaGateFooting.Refusal(at, zdo) != null)
        {
            player?.Message(MessageHud.MessageType.Center, ThresholdText.Text("sg_unpaired"));
            return;
        }
        long gate = 0L;
        while (gate == 0L)
            gate = ids.NextInt64(1L, long.MaxValue);
        GateGeometry line = new(other.GetPosition(), at);
        int sides = SeaGateFooting.Sides(line);
        // The older pillar anchors the gate; the one placing it takes the anchor over to write it.
        if (!other.IsOwner())
            other.SetOwner(ZDOMan.GetSessionID());
        Link(other, gate, at, true, sides);
        Link(zdo, gate, other.GetPosition(), false, sides);
        long owner = other.GetLong(ZDOVars.s_creator, 0L);
        GateAccess.SetModeAndOwner(other, GateAccess.GetMode(other), owner != 0L ? owner : player != null ? player.GetPlayerID() : 0L);
        SeaGateLog.LogInfo("pillars paired, gate " + gate);
        player?.Message(MessageHud.MessageType.Center, ThresholdText.Text("sg_paired"));
    }

    private static void Link(ZDO zdo, long gate, Vector3 partner, bool anchor, int sides)
    {
        zdo.Set(GateKey, gate);
        zdo.Set(PartnerKey, partner);
        zdo.Set(AnchorKey, anchor);
        zdo.Set(SidesKey, sides);
    }

    /// <summary>
    /// A pillar destroyed for real: its partner is told to unpair, through its owner. The server
    /// unpairs a partner nobody has loaded itself.
    /// </summary>
    internal static void Destroyed(GameObject go)
    {
        ZNetView gone = go != null ? go.GetComponent<ZNetView>() : null;
        ZDO zdo = gone != null && go.GetComponent<SeaGatePillar>() != null ? gone.GetZDO() : null;
        long gate = zdo != null ? zdo.GetLong(GateKey, 0L) : 0L;
        if (gate == 0L)
            return;
        foreach (ZDO partner in All().Where(z => z != zdo && z.GetLong(GateKey, 0L) == gate))
        {
            ZNetView other = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(partner) : null;
            if (other != null && other.IsValid())
                ZRoutedRpc.instance.InvokeRoutedRPC(partner.GetOwner(), partner.m_uid, UnpairRpc, gate);
            else if (ZNet.instance != null && ZNet.instance.IsServer())
                Unlink(partner);
        }
    }

    private static void Unlink(ZDO zdo)
    {
        zdo.Set(GateKey, 0L);
        zdo.Set(AnchorKey, false);
        zdo.Set(SidesKey, 0);
        SeaGateLog.LogInfo("a pillar lost its partner and is unpaired");
    }

    private void OnUnpair(long sender, long gate)
    {
        ZDO zdo = view.GetZDO();
        if (!view.IsOwner() || zdo.GetLong(GateKey, 0L) != gate
            || !SeaGateAuthority.AcceptsUnpair(SenderIdentity.IsFromServer(sender), sender, zdo.GetOwner()))
            return;
        Unlink(zdo);
    }

    public string GetHoverName() => global::Localization.instance.Localize(SeaGateWords.Pillar);

    public string GetHoverText()
    {
        ZDO anchor = GateAnchor();
        if (!SeaGateConfig.On || anchor == null)
            return global::Localization.instance.Localize(SeaGateWords.Pillar + "\n" + ThresholdText.Text("sg_unpaired"));
        string text = NameOf(anchor).RemoveRichTextTags()
            + "\n[<color=yellow><b>$KEY_Use</b></color>] " + ThresholdText.Text("sg_hover_rename")
            + "\n" + ThresholdText.Text("sg_hover_sailin");
        if (Plugin.Settings == null || Plugin.Settings.Get(ZalraRia.Threshold.Config.ThresholdSettings.Access.AccessModesEnabled))
            text += "\n" + GateAccess.CycleLine(GateAccess.GetMode(anchor));
        return global::Localization.instance.Localize(text);
    }

    /// <summary>Use renames the gate, Alt+Use cycles its access mode; both only for those who may.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user is not Player player || !SeaGateConfig.On)
            return false;
        ZDO anchor = GateAnchor();
        if (anchor == null)
        {
            player.Message(MessageHud.MessageType.Center, ThresholdText.Text("sg_unpaired"));
            return true;
        }
        bool admin = ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost();
        if (!GateAccess.MayCycle(anchor, player.GetPlayerID(), admin))
        {
            player.Message(MessageHud.MessageType.Center, ThresholdText.Text("sg_notowner"));
            return true;
        }
        if (alt)
            Send(anchor, ModeRpc, (int)GateAccess.NextMode(GateAccess.GetMode(anchor), admin));
        else if (TextInput.instance != null)
            TextInput.instance.RequestText(this, ThresholdText.Text("sg_rename"), NameLimit);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public string GetText()
    {
        ZDO anchor = GateAnchor();
        return anchor != null ? anchor.GetString(NameKey, "") : "";
    }

    public void SetText(string text)
    {
        ZDO anchor = GateAnchor();
        if (anchor != null)
            Send(anchor, RenameRpc, text ?? "");
    }

    private ZDO GateAnchor() => view != null && view.IsValid() ? Anchor(view.GetZDO().GetLong(GateKey, 0L)) : null;

    // The anchor's owner writes the gate's fields.
    private static void Send(ZDO anchor, string rpc, object value)
        => ZRoutedRpc.instance?.InvokeRoutedRPC(anchor.GetOwner(), anchor.m_uid, rpc, value);

    private void OnRename(long sender, string name)
    {
        ZDO zdo = view.GetZDO();
        if (!view.IsOwner() || !zdo.GetBool(AnchorKey)
            || !GateAccess.MayCycle(zdo, SenderIdentity.PlayerId(sender), SenderIdentity.IsAdmin(sender)))
            return;
        name = (name ?? "").RemoveRichTextTags().Trim();
        zdo.Set(NameKey, name.Length > NameLimit ? name.Substring(0, NameLimit) : name);
    }

    private void OnMode(long sender, int mode)
    {
        ZDO zdo = view.GetZDO();
        long player = SenderIdentity.PlayerId(sender);
        bool admin = SenderIdentity.IsAdmin(sender);
        if (!view.IsOwner() || !zdo.GetBool(AnchorKey) || !GateAccess.MaySet(mode, admin)
            || !GateAccess.MayCycle(zdo, player, admin))
            return;
        GateAccess.SetModeAndOwner(zdo, (AccessMode)mode, player);
    }
}
