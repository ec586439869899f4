using ZalraRia.Threshold.Access;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The helmsman's pick of a destination gate, checked on the ship's owner.</summary>
public static class JumpChoice
{
    private static readonly System.Random ids = new();

    public static void OnPick(Ship ship, long sender, int stopId, long gateId)
    {
        ZNetView view = ship != null ? ship.m_nview : null;
        if (view == null || !view.IsValid() || !view.IsOwner())
            return;
        ZDO zdo = view.GetZDO();
        // Only an answer to the stop the ship is at counts; a late or repeated one is dropped.
        if (SeaGateFields.GetState(zdo) != JumpState.Choosing || zdo.GetInt(SeaGateFields.StopKey) != stopId)
            return;
        long player = SenderIdentity.PlayerId(sender);
        bool admin = SenderIdentity.IsAdmin(sender);
        long helm = ship.m_shipControlls != null ? ship.m_shipControlls.GetUser() : 0L;
        if (player == 0L || helm != player)
        {
            SeaGateGrant.Tell(sender, ThresholdText.Text("sg_denied_nohelm"));
            return;
        }
        if (gateId == 0L)
        {
            Release(zdo);
            return;
        }
        long source = zdo.GetLong(SeaGateFields.StopGateKey, 0L);
        ZDO dest = gateId == source ? null : SeaGatePillar.Anchor(gateId);
        string refusal = Refusal(ship, dest, player, admin);
        if (refusal != null)
        {
            SeaGateGrant.Tell(sender, refusal);
            return;
        }

        int jump = 0;
        while (jump == 0)
            jump = ids.Next(1, int.MaxValue);
        zdo.Set(SeaGateFields.StateKey, (int)JumpState.Frozen);
        zdo.Set(SeaGateFields.JumpKey, jump);
        zdo.Set(SeaGateFields.DestKey, gateId);
        // How long the frozen ship waits for a crew member to reach the gate before it goes without them.
        zdo.Set(SeaGateFields.ShieldKey, SeaGateFields.After(SeaGateConfig.CrewWaitSeconds.Value));
        GateGeometry line = SeaGatePillar.Geometry(dest);
        SeaGateGrant.Send(jump, new JumpGrant(source, gateId, line.Anchor, line.Partner,
            dest.GetInt(SeaGatePillar.SidesKey, 0), 0f));
        var crew = new System.Collections.Generic.List<long> { player };
        foreach (Player aboard in ship.m_players)
            if (aboard != null && !crew.Contains(aboard.GetPlayerID()))
                crew.Add(aboard.GetPlayerID());
        CrewJump.Send(zdo.m_uid, jump, crew);
        SeaGateLog.LogInfo("jump " + jump + " granted to gate " + gateId);
    }

    /// <summary>The ship sails on from where it stopped.</summary>
    internal static void Release(ZDO zdo)
    {
        zdo.Set(SeaGateFields.StateKey, (int)JumpState.None);
        zdo.Set(SeaGateFields.StopGateKey, 0L);
    }

    // Why the ship may not go to the gate, or null.
    private static string Refusal(Ship ship, ZDO dest, long player, bool admin)
    {
        if (dest == null)
            return ThresholdText.Text("sg_denied_gone");
        if (!GateAccess.MayTarget(dest, player, admin))
            return ThresholdText.Text(GateAccess.GetMode(dest) switch
            {
                AccessMode.Private => "sg_denied_private",
                AccessMode.Admin => "sg_denied_admin",
                _ => "sg_denied_closed",
            });
        if (!SeaGateConfig.AllowRestrictedCargo.Value && !Teleportable(ship))
            return ThresholdText.Text("sg_denied_cargo");
        // A gate with no water out of it on either side has nowhere to put the ship.
        if (dest.GetInt(SeaGatePillar.SidesKey, 0) == 0)
            return ThresholdText.Text("sg_denied_notready");
        return GateAccess.Blocked(out string reason) ? reason : null;
    }

    // What the crew carries and the ship's hold: all of it may pass.
    private static bool Teleportable(Ship ship)
    {
        foreach (Player aboard in ship.m_players)
            if (aboard != null && !aboard.GetInventory().IsTeleportable(false))
                return false;
        Container hold = ship.GetComponentInChildren<Container>();
        return hold == null || hold.GetInventory().IsTeleportable(false);
    }
}
