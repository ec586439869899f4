/*
 * Sends the player IDs that ride with a ship on a jump to every peer as one routed message. Each
 * receiving peer boards its own local player through CrewHold when that player's ID is on the
 * list. EnsureRegistered must run before Send so the handler exists, and it registers once per
 * ZRoutedRpc instance. Clear forgets that instance, so the next one registers again.
 */
using System.Collections.Generic;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Moves each player aboard with the ship.</summary>
public static class CrewJump
{
    private const string CrewRpc = "threshold.SeaGateCrew";

    private static ZRoutedRpc registeredOn;

    public static void EnsureRegistered()
    {
        ZRoutedRpc rpc = ZRoutedRpc.instance;
        if (rpc == null || rpc == registeredOn)
            return;
        rpc.Register<ZPackage>(CrewRpc, OnCrew);
        registeredOn = rpc;
    }

    internal static void Clear() => registeredOn = null;

    /// <summary>Tells every peer which players go with the ship on a jump.</summary>
    internal static void Send(ZDOID ship, int jumpId, List<long> crew)
    {
        var package = new ZPackage();
        package.Write(ship.UserID);
        package.Write((long)ship.ID);
        package.Write(jumpId);
        package.Write(crew.Count);
        foreach (long player in crew)
            package.Write(player);
        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, CrewRpc, package);
    }

    private static void OnCrew(long sender, ZPackage package)
    {
        // Fields are read back in the order Send wrote them. The ship ID, which Send widened to
        // long, is narrowed back to uint here.
        var ship = new ZDOID(package.ReadLong(), (uint)package.ReadLong());
        int jump = package.ReadInt();
        int count = package.ReadInt();
        Player local = Player.m_localPlayer;
        for (int i = 0; i < count; i++)
            if (local != null && package.ReadLong() == local.GetPlayerID())
                CrewHold.Board(ship, jump);
    }
}
