using UnityEngine;
using ZalraRia.Threshold.SeaGates;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>A granted jump landing: the ship is moved into the destination gate.</summary>
public static class ShipJump
{
    /// <summary>
    /// A crew member reached the destination: the ship's owner moves the frozen ship into the
    /// gate, facing out over water. Reported again once the crew stands aboard, it settles the
    /// ship and starts its shield (<see cref="SeaGates.Tick"/> does so after Crew Wait Seconds
    /// if nobody does, and moves and settles a frozen ship no crew member reached in that time).
    /// </summary>
    public static void OnLanded(Ship ship, long sender, int jumpId, long playerId)
    {
        ZNetView view = ship != null ? ship.m_nview : null;
        if (view == null || !view.IsValid() || !view.IsOwner())
            return;
        ZDO zdo = view.GetZDO();
        JumpState state = SeaGateFields.GetState(zdo);
        if (state is not (JumpState.Frozen or JumpState.Moved) || zdo.GetInt(SeaGateFields.JumpKey) != jumpId
            || !SeaGateAuthority.AcceptsLanding(SenderIdentity.IsFromServer(sender), sender,
                SenderIdentity.PlayerId(sender), playerId, zdo.GetOwner()))
            return;
        if (state == JumpState.Moved)
        {
            Settle(zdo);
            return;
        }
        if (!Move(ship, zdo))
            return;
        // How long the moved ship waits for its crew before it settles anyway.
        zdo.Set(SeaGateFields.ShieldKey, SeaGateFields.After(SeaGateConfig.CrewWaitSeconds.Value));
        SeaGateLog.LogInfo("jump " + jumpId + " landed at gate " + zdo.GetLong(SeaGateFields.DestKey, 0L));
    }

    /// <summary>Moves the frozen ship into its destination gate; false when the gate is gone and the ship is released.</summary>
    internal static bool Move(Ship ship, ZDO zdo)
    {
        ZDO dest = SeaGatePillar.Anchor(zdo.GetLong(SeaGateFields.DestKey, 0L));
        // The gate went while the crew travelled: the ship stays where it stopped, free again.
        if (dest == null)
        {
            JumpChoice.Release(zdo);
            zdo.Set(SeaGateFields.ShieldKey, 0L);
            return false;
        }
        GateGeometry line = SeaGatePillar.Geometry(dest);
        int side = Side(dest.GetInt(SeaGatePillar.SidesKey, 0));
        Vector3 at = line.Center;
        at.y = ship.transform.position.y;
        Quaternion facing = line.Facing(side);
        ship.transform.SetPositionAndRotation(at, facing);
        zdo.SetPosition(at);
        zdo.SetRotation(facing);
        zdo.Set(SeaGateFields.StateKey, (int)JumpState.Moved);
        return true;
    }

    /// <summary>The side a ship leaves a gate by: +1 when it has water, else -1.</summary>
    public static int Side(int sides) => (sides & 1) != 0 ? 1 : -1;

    /// <summary>The ship is free to sail and takes no damage for Protection Seconds.</summary>
    internal static void Settle(ZDO zdo)
    {
        zdo.Set(SeaGateFields.StateKey, (int)JumpState.Settled);
        zdo.Set(SeaGateFields.ShieldKey, SeaGateFields.After(SeaGateConfig.ProtectionSeconds.Value));
    }
}
