using HarmonyLib;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Localization;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Routing;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>
/// Who is on the end of a travel request, and whether access modes are live. Sender/admin
/// resolution is dedicated-safe (host peer ability, not <c>Player.m_localPlayer</c>); the policy
/// itself lives in the pure <see cref="PortalAccessRules"/>.
/// </summary>
public static class SenderIdentity
{
    /// <summary>The player id behind a routed sender, or 0. The headless host is the server
    /// peer, so writers are identified through the peer's character, never the host's own
    /// (nonexistent) player.</summary>
    public static long PlayerId(long sender)
    {
        // During shutdown or before networking starts, ZNet is null and no peer is looked up. The
        // sender then resolves as 0 unless it is the local loopback.
        var peer = ZNet.instance != null ? ZNet.instance.GetPeer(sender) : null;
        if (peer != null) return PeerPlayerId(peer);
        // A loopback sender (one process hosting) has no peer but is the local player.
        if (ZRoutedRpc.instance != null && sender == ZRoutedRpc.instance.m_id && Player.m_localPlayer != null)
            return Player.m_localPlayer.GetPlayerID();
        // 0 is the "nobody" id. SetModeAndOwner never stamps it as an owner.
        return 0;
    }

    /// <summary>A peer's player id. Beyond Valheim's own m_playerID read it falls back to the
    /// peer's character ZDO - on the headless host m_playerID only arrives with the PlayerProfile
    /// routed a beat after the peer connects, and a travel in that window would read as id 0.</summary>
    public static long PeerPlayerId(ZNetPeer peer)
    {
        if (peer.m_playerID != 0) return peer.m_playerID;
        // A peer whose character has not spawned has no ZDO to fall back on, so it reads as 0 for
        // now.
        if (peer.m_characterID.IsNone() || ZDOMan.instance == null) return 0;
        var zdo = ZDOMan.instance.GetZDO(peer.m_characterID);
        // The character ZDO may not have synced yet. A missing ZDO reads as 0, like an unknown
        // sender.
        return zdo != null ? zdo.GetLong(ZDOVars.s_playerID, 0L) : 0L;
    }

    /// <summary>True for a request from the server peer, or from the local loopback when this
    /// process is the server.</summary>
    public static bool IsFromServer(long sender)
    {
        if (ZNet.instance == null || ZRoutedRpc.instance == null) return false;
        // A server has no peer entry for itself, so its own requests arrive under the routed RPC
        // id.
        if (ZNet.instance.IsServer()) return sender == ZRoutedRpc.instance.m_id; // local loopback
        var server = ZNet.instance.GetServerPeer();
        // On a client, the only sender treated as the server is the connected server peer. With no
        // server peer, nothing counts as the server.
        return server != null && sender == server.m_uid;
    }

    /// <summary>True when the sender is a trusted admin. Resolved from the sender's peer rather
    /// than the local player, so a dedicated host running the request is judged correctly.</summary>
    public static bool IsAdmin(long sender)
    {
        if (ZNet.instance == null) return false;
        var peer = ZNet.instance.GetPeer(sender);
        // A peer with no socket has no host name to check, so it is never treated as an admin.
        if (peer != null)
            return peer.m_socket != null && ZNet.instance.IsAdmin(peer.m_socket.GetHostName());
        // Covers one-process hosting, where the server is also the local client.
        return ZRoutedRpc.instance != null && sender == ZRoutedRpc.instance.m_id
            && ZNet.instance.LocalPlayerIsAdminOrHost();
    }
}

/// <summary>Read/write of gate access state on the ZDO, plus the config plumbing the pure
/// decisions take as plain values.</summary>
public static class GateAccess
{
    /// <summary>
    /// Stable hashes keep the same keys across processes and sessions. Renaming either string
    /// orphans the values already stored on existing gates.
    /// </summary>
    private static readonly int ModeHash = PortalFields.ModeKey.GetStableHashCode();
    private static readonly int OwnerHash = PortalFields.OwnerKey.GetStableHashCode();

    /// <summary>The master switch. Read live so the Configuration Manager applies without a reload.</summary>
    private static bool ModesOn => Plugin.Settings == null
        || Plugin.Settings.Get(ThresholdSettings.Access.AccessModesEnabled);

    /// <summary>
    /// NoMode marks a ZDO that never had a mode written. PortalFields.Mode decides how that maps.
    /// </summary>
    public static AccessMode GetMode(ZDO? zdo) => zdo == null
        ? default
        : PortalFields.Mode(zdo.GetInt(ModeHash, PortalFields.NoMode));

    public static long GetOwner(ZDO? zdo) => zdo == null ? 0L : zdo.GetLong(OwnerHash, 0L);

    /// <summary>Can this viewer target <paramref name="zdo"/>?</summary>
    public static bool MayTarget(ZDO? zdo, long playerId, bool isAdmin)
        => MayTarget(GetMode(zdo), GetOwner(zdo), playerId, isAdmin);

    /// <inheritdoc cref="PortalAccessRules.MayTarget"/>
    public static bool MayTarget(AccessMode mode, long owner, long playerId, bool isAdmin)
        => PortalAccessRules.MayTarget(mode, owner, new AccessViewer(playerId, isAdmin), ModesOn);

    /// <inheritdoc cref="PortalAccessRules.MayCycle"/>
    public static bool MayCycle(ZDO? zdo, long playerId, bool isAdmin)
        => PortalAccessRules.MayCycle(GetMode(zdo), GetOwner(zdo), new AccessViewer(playerId, isAdmin));
    /// <summary>The next mode, skipping values the viewer could never set.</summary>
    public static AccessMode NextMode(AccessMode mode, bool isAdmin)
        => PortalAccessRules.NextMode(mode, new AccessViewer(0, isAdmin));

    /// <summary>Whether <paramref name="raw"/> (from the client) is a mode the viewer may write.</summary>
    public static bool MaySet(long raw, bool isAdmin)
        => raw >= 0 && raw <= int.MaxValue
           && PortalAccessRules.MaySet((AccessMode)raw, new AccessViewer(0, isAdmin));

    /// <summary>
    /// Sets the mode and stamps the owner the first time round, so a private gate belongs to its
    /// creator and not to whichever admin last poked it.
    /// </summary>
    public static void SetModeAndOwner(ZDO zdo, AccessMode mode, long playerId)
    {
        // The mode is always overwritten. The owner is written only while unset and only for a
        // known id, so the first non-zero writer keeps ownership.
        zdo.Set(ModeHash, (int)mode);
        if (GetOwner(zdo) == 0 && playerId != 0) zdo.Set(OwnerHash, playerId);
    }

    /// <summary>
    /// The global-key blockade, with the localized reason when travel is refused.
    /// </summary>
    public static bool Blocked(out string reason)
    {
        // The reason is preset so the NoPortals branch returns with it. A false return also leaves
        // it set, so callers must check the result first.
        reason = TravelRules.TextKey(TravelRefusal.WorldBlocked);
        var zone = ZoneSystem.instance;
        if (zone == null) return false;
        if (zone.GetGlobalKey(GlobalKeys.NoPortals))
            return true;
        if (TravelRules.BossBlocked(zone.GetGlobalKey(GlobalKeys.NoBossPortals),
            RandEventSystem.instance != null && RandEventSystem.instance.GetBossEvent() != null,
            zone.GetGlobalKey(GlobalKeys.activeBosses, out var activeBosses) ? activeBosses : 0f))
        {
            reason = TravelRules.TextKey(TravelRefusal.BossBlocked);
            return true;
        }
        return false;
    }

    /// <summary>The targeting hint line for a mode, as the client-side beam raycast draws it.</summary>
    public static string CycleLine(AccessMode mode)
        => "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] " + ThresholdText.Text(ThresholdTextKeys.Mode(mode));
}

/// <summary>
/// Runs after every ZRoutedRpc construction, so each new routed RPC instance gets the sea-gate
/// handlers.
/// </summary>
[HarmonyPatch(typeof(ZRoutedRpc), MethodType.Constructor, new[] { typeof(bool) })]
public static class SeaGateRpcPatch
{
    /// <summary>Register sea-gate RPCs once the routed RPC system has been constructed.</summary>
    [HarmonyPostfix]
    public static void Postfix()
    {
        SeaGateIndex.EnsureRegistered();
        SeaGateGrant.EnsureRegistered();
        CrewJump.EnsureRegistered();
    }
}
