using System;
using System.Linq;
using UnityEngine;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Portals;
using CruciblePlugin = ZalraRia.Cyribex.Crucible.Plugin;
using Plugin = ZalraRia.Threshold.Runtime.Plugin;

namespace ZalraRia.Threshold.Host;

// Portal edits as the players make them: keys held while using a portal, the admin list, the portal list
// as a player's picker filters it, and replies lost on the way back. A player at the keyboard other than
// the host's own plays on a client connected to this host: their requests come from that connection.
public sealed partial class HostSession
{
    private KeyCode[] held = new KeyCode[0];

    // Holds the keys down (e.g. E LeftAlt, or E+LeftShift) until the next hold; without keys, lets go.
    [HostCommand("hold", "[keys]")]
    private void Hold(string[] args)
    {
        KeyCode[] keys = args.SelectMany(a => a.Split('+', StringSplitOptions.RemoveEmptyEntries))
            .Select(k => Enum.TryParse(k.Trim(), true, out KeyCode key) ? key : throw new ArgumentException("no key named " + k))
            .ToArray();
        foreach (KeyCode key in held)
            Input.SetKey(key, false);
        foreach (KeyCode key in keys)
            Input.SetKey(key, true);
        held = keys;
        Console.WriteLine(keys.Length == 0 ? "no keys held" : "holding " + string.Join(" + ", keys));
    }

    // Puts the player at the keyboard on the game's admin list, or takes them off; the host is always admin.
    [HostCommand("admin", "on|off")]
    private void AdminList(string[] args)
    {
        if (args.Length == 0 || (args[0] != "on" && args[0] != "off"))
            throw new ArgumentException("on or off is needed");
        string host = ZNet.instance.GetPeer(Connection())?.m_socket.GetHostName();
        ZNet.instance.m_adminList.Remove(host);
        if (args[0] == "on" && host != null)
            ZNet.instance.m_adminList.Add(host);
        Console.WriteLine(Player.GetPlayerID() + (Admin() ? " is admin" : " is not admin"));
    }

    // The portal list as the picker filters it for the player at the keyboard, read afresh as the picker opens.
    [HostCommand("list", "")]
    private void List(string[] args)
    {
        ThresholdPortals.RefreshNow();
        var viewer = new AccessViewer(Player.GetPlayerID(), Admin());
        bool modes = Plugin.Settings.Get(ThresholdSettings.Access.AccessModesEnabled);
        foreach (PortalEntry entry in ThresholdPortals.Current.Where(p => PortalAccessRules.MayTarget(p, viewer, modes)))
        {
            int number = built.FindIndex(b => b != null && EntryOf(b)?.Id.Equals(entry.Id) == true) + 1;
            Console.WriteLine(FormattableString.Invariant(
                $"#{number} '{entry.Tag}' {entry.Mode}{(entry.Owner != 0 ? " of " + entry.Owner : "")}{(entry.IsHub ? ", hub " + entry.HubName : "")}"));
        }
    }

    // Whether replies come back; off loses them, as on a failing network.
    [HostCommand("replies", "on|off")]
    private void Replies(string[] args)
    {
        if (args.Length == 0 || (args[0] != "on" && args[0] != "off"))
            throw new ArgumentException("on or off is needed");
        CruciblePlugin.RequestClient.LosesReplies = args[0] == "off";
    }

    // Requests come from the connection of the player at the keyboard.
    private void ConnectPlayers()
    {
        if (CruciblePlugin.RequestClient != null)
            CruciblePlugin.RequestClient.Sender = Connection;
    }

    // The peer id of the keyboard player's client connection, made when first needed; 0 for the host's own player.
    private long Connection()
    {
        long id = Player != null ? Player.GetPlayerID() : PlayerId;
        if (id == PlayerId)
            return 0;
        ZNetPeer peer = ZNet.instance.m_peers.FirstOrDefault(p => p.m_playerID == id && !p.m_server);
        if (peer == null)
            ZNet.instance.m_peers.Add(peer = new ZNetPeer(new PeerSocket("Steam_" + id), false) { m_uid = 90000 + id, m_playerID = id });
        return peer.m_uid;
    }

    // The player at the keyboard is admin: the host always, another player when on the admin list.
    private bool Admin() => Connection() == 0
        ? ZNet.instance.LocalPlayerIsAdminOrHost()
        : ZNet.instance.IsAdmin(ZNet.instance.GetPeer(Connection()).m_socket.GetHostName());

    private static PortalEntry EntryOf(GameObject portal) =>
        ZalraRia.Threshold.Runtime.Travel.ThresholdTravel.EntryOf(portal.GetComponent<TeleportWorld>());

    // A ward to build: as a prefab it sleeps, so it guards nothing itself.
    private static GameObject Ward()
    {
        var ward = new GameObject("guard_stone");
        ward.SetActive(false);
        ward.AddComponent<ZNetView>();
        ward.AddComponent<Piece>();
        ward.AddComponent<PrivateArea>();
        return ward;
    }
}
