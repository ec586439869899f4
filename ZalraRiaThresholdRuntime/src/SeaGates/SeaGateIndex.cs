/*
 * Keeps a local copy of the sea gates the server lets this player see. A client calls
 * RequestFromServer. The server's OnRequest keeps only the anchors that GateAccess.MayTarget
 * allows for the sender's player id and admin status, then sends them back. OnList then replaces
 * the cached Gates, but only when the answer came from the server.
 */
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Access;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The server's list of gates, as the asker may see it.</summary>
public static class SeaGateIndex
{
    private const string RequestRpc = "threshold.SeaGateListRequest";
    private const string ListRpc = "threshold.SeaGateList";

    private static readonly List<SeaGateInfo> gates = new List<SeaGateInfo>();
    private static ZRoutedRpc registeredOn;

    public static IReadOnlyList<SeaGateInfo> Gates => gates;

    /// <summary>Registers the request (answered on the server) and the answer once per routed RPC system.</summary>
    public static void EnsureRegistered()
    {
        ZRoutedRpc rpc = ZRoutedRpc.instance;
        // The check compares instances, so a newly built routed RPC system gets the handlers
        // again, while repeat calls on the same one do nothing.
        if (rpc == null || rpc == registeredOn)
            return;
        rpc.Register(RequestRpc, OnRequest);
        rpc.Register<ZPackage>(ListRpc, OnList);
        registeredOn = rpc;
    }

    public static void RequestFromServer()
    {
        EnsureRegistered();
        ZRoutedRpc.instance?.InvokeRoutedRPC(RequestRpc);
    }

    public static void Clear()
    {
        gates.Clear();
        // Forgetting registeredOn lets the next EnsureRegistered register on whichever instance is
        // current.
        registeredOn = null;
    }

    /// <summary>The gates the asker may sail to, read from the anchors on the server.</summary>
    private static void OnRequest(long sender)
    {
        if (ZNet.instance == null || !ZNet.instance.IsServer() || !SeaGateConfig.On)
            return;
        long player = SenderIdentity.PlayerId(sender);
        bool admin = SenderIdentity.IsAdmin(sender);
        // The filter runs on the server for each asker, so a gate the asker may not target is
        // never sent.
        List<ZDO> listed = SeaGatePillar.Anchors().Where(zdo => GateAccess.MayTarget(zdo, player, admin)).ToList();
        var package = new ZPackage();
        package.Write(listed.Count);
        // The write order here (gate id, center, name, mode, owner) must match the read order in
        // OnList.
        foreach (ZDO anchor in listed)
        {
            package.Write(anchor.GetLong(SeaGatePillar.GateKey, 0L));
            package.Write(SeaGatePillar.Geometry(anchor).Center);
            package.Write(anchor.GetString(SeaGatePillar.NameKey, ""));
            package.Write((int)GateAccess.GetMode(anchor));
            package.Write(GateAccess.GetOwner(anchor));
        }
        ZRoutedRpc.instance.InvokeRoutedRPC(sender, ListRpc, package);
    }

    private static void OnList(long sender, ZPackage package)
    {
        // Only the server's answer replaces the list.
        if (!SenderIdentity.IsFromServer(sender) || package == null)
            return;
        // Reading into a separate list means a read that throws partway leaves the previous gates
        // in place.
        var read = new List<SeaGateInfo>();
        int count = package.ReadInt();
        for (int i = 0; i < count; i++)
            read.Add(new SeaGateInfo(package.ReadLong(), package.ReadVector3(), package.ReadString(),
                (AccessMode)package.ReadInt(), package.ReadLong()));
        gates.Clear();
        gates.AddRange(read);
    }
}
