// Stand-in for the game's TeleportWorld and TeleportWorldTrigger (global namespace): only the members this plug-in calls.
// A portal keeps its tag on its ZDO and pairs with the other portal of the same tag; walking into its trigger
// teleports the local player to the front of the paired portal.
using System.Runtime.CompilerServices;
using UnityEngine;

public class TeleportWorld : MonoBehaviour, Hoverable, Interactable, TextReceiver
{
    public ZNetView m_nview;
    public float m_exitDistance = 1f;
    public bool m_allowAllItems;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid())
            return;
        m_nview.Register<string, string>("RPC_SetTag", RPC_SetTag);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string text = "$piece_portal $piece_portal_tag:\"" + GetText() + "\"  [" +
                      (HaveTarget() ? "$piece_portal_connected" : "$piece_portal_unconnected") +
                      "]\n[<color=yellow><b>$KEY_Use</b></color>] $piece_portal_settag";
        return Localization.instance.Localize(text);
    }

    public string GetHoverName() => "$piece_portal";

    // Use: asks for a new tag where the player has access.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold)
            return false;
        if (!PrivateArea.CheckAccess(transform.position))
        {
            (human as Player)?.Message(MessageHud.MessageType.Center, "$piece_noaccess");
            return true;
        }
        if (TextInput.instance != null)
            TextInput.instance.RequestText(this, "$piece_portal_tag", 10);
        return true;
    }

    // An item used on a portal does nothing.
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public string GetText() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_tag, "") : "";

    // The new tag goes to the portal's owner, written with the local platform user as its author.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetText(string text)
    {
        if (m_nview == null || !m_nview.IsValid())
            return;
        string author = Splatform.PlatformManager.DistributionPlatform?.LocalUser?.PlatformUserID.ToString() ?? "";
        m_nview.InvokeRPC("RPC_SetTag", text ?? "", author);
    }

    // A new tag ends the pairing made under the old one.
    public void RPC_SetTag(long sender, string tag, string author)
    {
        if (!m_nview.IsOwner() || GetText() == tag)
            return;
        var zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_tag, tag);
        zdo.Set(ZDOVars.s_tagauthor, author);
        zdo.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveTarget()
    {
        Target();
        return m_nview != null && m_nview.IsValid() &&
               !m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal).IsNone();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TargetFound() => Target() != null;

    // The portal's look follows, moment by moment, whether its pair is found (which pairs it by tag).
    public void Update() => TargetFound();

    // The game's own jump: to the front of the portal paired by tag, if what is carried may go through.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Teleport(Player player)
    {
        if (player == null || m_nview == null || !m_nview.IsValid())
            return;
        var target = Target();
        if (target == null)
            return;
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoPortals))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_blocked");
            return;
        }
        if (!player.GetInventory().IsTeleportable(m_allowAllItems))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
            return;
        }
        var rotation = target.GetRotation();
        var exit = target.GetPosition() + rotation * new Vector3(0f, 0f, m_exitDistance);
        player.TeleportTo(exit, rotation, true);
    }

    // The paired portal: the connected one while it still carries the same tag, otherwise another portal with
    // this tag that is not paired elsewhere (both are then connected to each other). Null when there is none.
    private ZDO Target()
    {
        if (m_nview == null || !m_nview.IsValid() || ZDOMan.instance == null)
            return null;
        var zdo = m_nview.GetZDO();
        string tag = GetText();
        var connection = zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        var linked = ZDOMan.instance.GetZDO(connection);
        if (linked != null && linked.GetString(ZDOVars.s_tag, "") == tag)
            return linked;
        if (!connection.IsNone())
            zdo.UpdateConnection(ZDOExtraData.ConnectionType.Portal, ZDOID.None);
        if (tag.Length == 0)
            return null;
        foreach (var other in ZDOMan.instance.GetPortalList())
        {
            var theirs = other.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
            if (other == zdo || !other.IsValid() || other.GetString(ZDOVars.s_tag, "") != tag ||
                !(theirs.IsNone() || theirs == zdo.m_uid || ZDOMan.instance.GetZDO(theirs)?.GetString(ZDOVars.s_tag, "") != tag))
                continue;
            zdo.UpdateConnection(ZDOExtraData.ConnectionType.Portal, other.m_uid);
            other.UpdateConnection(ZDOExtraData.ConnectionType.Portal, zdo.m_uid);
            return other;
        }
        return null;
    }
}

public class TeleportWorldTrigger : MonoBehaviour
{
    private TeleportWorld m_teleportWorld;

    public void Awake() => m_teleportWorld = Hierarchy.InParents<TeleportWorld>(this);

    // The local player walked in.
    public void OnTriggerEnter(Collider colliderIn)
    {
        var player = colliderIn != null ? colliderIn.GetComponent<Player>() : null;
        if (player == null || player != Player.m_localPlayer || m_teleportWorld == null)
            return;
        m_teleportWorld.Teleport(player);
    }
}
