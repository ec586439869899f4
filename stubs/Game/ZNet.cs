// Stand-in for the game's ZNet, ZNetPeer, ZRpc and ISocket (global namespace): only the members this plug-in calls.
// Says whether this process is the server, holds the connected peers, the admin list and the world id.
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public enum ConnectionStatus
    {
        None,
        Connecting,
        Connected,
    }

    public static ZNet instance;

    // A client's state of its link to the server; a server is always connected to itself.
    public static ConnectionStatus m_connectionStatus = ConnectionStatus.None;

    public bool m_isServer = true;
    public bool m_isDedicated;
    public long m_worldUID;
    public bool m_localPlayerIsAdmin;
    public Vector3 m_referencePosition;
    public readonly List<ZNetPeer> m_peers = new();
    public readonly List<string> m_adminList = new();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public static ConnectionStatus GetConnectionStatus() =>
        instance != null && instance.IsServer() ? ConnectionStatus.Connected : m_connectionStatus;

    public bool IsServer() => m_isServer;

    // The world's clock, shared by every peer: it runs with the game's time.
    public System.DateTime GetTime() => new System.DateTime(2000, 1, 1).AddSeconds(Time.time);

    public bool IsDedicated() => m_isDedicated;

    public long GetWorldUID() => m_worldUID;

    public ZNetPeer GetPeer(long uid) => m_peers.Find(peer => peer.m_uid == uid);

    // A client's link to the server; a server has none.
    public ZNetPeer GetServerPeer() => IsServer() ? null : m_peers.Find(peer => peer.m_server);

    public ZRpc GetServerRPC() => GetServerPeer()?.m_rpc;

    public bool IsAdmin(string hostName) => m_adminList.Contains(hostName);

    // The host is admin of its own world; a client is when the server said so.
    public bool LocalPlayerIsAdminOrHost() => IsServer() || m_localPlayerIsAdmin;

    // Where the world is loaded around: the local player, or the set point when there is none.
    public Vector3 GetReferencePosition() =>
        Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : m_referencePosition;
}

public class ZNetPeer
{
    public readonly ISocket m_socket;
    public readonly ZRpc m_rpc;
    public readonly bool m_server;
    public long m_uid;
    public long m_playerID;
    public ZDOID m_characterID = ZDOID.None;

    public ZNetPeer(ISocket socket, bool server)
    {
        m_socket = socket;
        m_rpc = new ZRpc(socket);
        m_server = server;
    }

    // A peer is ready once it has said who it is.
    public bool IsReady() => m_uid != 0L;
}

public class ZRpc
{
    private readonly ISocket m_socket;

    public ZRpc(ISocket socket) => m_socket = socket;

    public bool IsConnected() => m_socket != null && m_socket.IsConnected();
}

public interface ISocket
{
    bool IsConnected();

    string GetHostName();
}
