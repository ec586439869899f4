using HarmonyLib;
using UnityEngine;
using ZalraRia.Threshold.Routing;
using ZalraRia.Threshold.SeaGates;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>
/// Holds a crew member's teleport until the ship is there. The jump starts between teleports
/// (<see cref="Between"/>); while it is held (<see cref="Step"/>) the player waits at the
/// destination, reports the landing to the ship, and goes aboard once the ship has moved. After
/// Crew Wait Seconds without the ship, the player is set ashore beside the destination gate.
/// </summary>
public static class CrewHold
{
    /// <summary>The teleport timer is held here, past the game's landing step (2 s), until the ship is there.</summary>
    private const float HoldAt = 2.5f;

    private static readonly AccessTools.FieldRef<Player, float> Timer = AccessTools.FieldRefAccess<Player, float>("m_teleportTimer");
    private static readonly AccessTools.FieldRef<Player, Vector3> Target = AccessTools.FieldRefAccess<Player, Vector3>("m_teleportTargetPos");
    private static readonly AccessTools.FieldRef<Player, Quaternion> TargetRot = AccessTools.FieldRefAccess<Player, Quaternion>("m_teleportTargetRot");

    private static (ZDOID Ship, int Jump)? boarded;
    private static ZDOID ship;
    private static int jump;
    private static JumpGrant grant;
    private static float waited;
    private static bool reported;
    private static bool shieldOnLanding;
    private static bool landedAboard;
    private static int lastJump;

    public static bool Holding { get; private set; }

    /// <summary>Where a player held mid-jump stands: beside the destination gate.</summary>
    public static Vector3 Ashore => grant.DestAnchor;

    /// <summary>The local player is crew on a granted jump.</summary>
    internal static void Board(ZDOID shipId, int jumpId)
    {
        if (jumpId != lastJump)
            boarded = (shipId, jumpId);
    }

    /// <summary>Every frame without a hold: starts a boarded jump, and shields a landed one.</summary>
    public static void Between(Player player)
    {
        if (shieldOnLanding && !player.IsTeleporting())
        {
            shieldOnLanding = false;
            JumpProtection.Start(SeaGateConfig.ProtectionSeconds.Value);
            if (landedAboard)
                Report(player);
        }
        if (boarded is not { } next)
            return;
        boarded = null;
        if (!SeaGateGrant.TryGet(next.Jump, out JumpGrant granted))
            return;
        GateGeometry line = granted.DestGeometry;
        Ship aboard = player.GetControlledShip();
        bool teleported = player.TeleportTo(line.Center, line.Facing(ShipJump.Side(granted.DestSides)), true);
        var decision = CrewTeleportDecision.AfterAttempt(next.Jump, teleported);
        // A player the game would not teleport stays where they are; the ship goes without them.
        if (decision.Decline)
            return;
        lastJump = decision.LastJump;
        if (decision.ReleaseHelm && aboard != null)
            aboard.m_shipControlls.Interact(player, false, false);
        ship = next.Ship;
        jump = next.Jump;
        grant = granted;
        waited = 0f;
        reported = false;
        Holding = true;
    }

    /// <summary>Runs instead of the game's teleport step while held; false hands the step back to the game.</summary>
    public static bool Step(Player player, float dt)
    {
        if (!player.IsTeleporting() || player.IsDead())
        {
            End();
            return false;
        }
        waited += dt;
        ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(ship) : null;
        bool ours = zdo != null && zdo.GetInt(SeaGateFields.JumpKey) == jump;
        JumpState state = SeaGateFields.GetState(zdo);
        if (ours && state is JumpState.Moved or JumpState.Settled)
        {
            // The ship is there: the player lands aboard it.
            Target(player) = zdo.GetPosition();
            TargetRot(player) = zdo.GetRotation();
            Land();
            landedAboard = true;
            return false;
        }
        if (!ours || state != JumpState.Frozen || waited > SeaGateConfig.CrewWaitSeconds.Value)
        {
            Target(player) = Ashore;
            player.Message(MessageHud.MessageType.Center, ThresholdText.Text("sg_fallback"));
            Land();
            return false;
        }
        ref float timer = ref Timer(player);
        timer = System.Math.Min(timer + dt, HoldAt);
        // As the game does past 2 s: the player waits at the destination, so its area loads.
        if (timer > JumpRules.MoveAt)
            player.transform.SetPositionAndRotation(Target(player), TargetRot(player));
        if (!reported && timer > JumpRules.MoveAt && ZNetScene.instance != null && ZNetScene.instance.IsAreaReady(Target(player)))
        {
            reported = true;
            Report(player);
        }
        return true;
    }

    // Tells the ship this crew member is at the destination: first to move it, then, aboard, to settle it.
    private static void Report(Player player)
    {
        ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(ship) : null;
        ZNetView view = zdo != null && ZNetScene.instance != null ? ZNetScene.instance.FindInstance(zdo) : null;
        if (view != null && view.IsValid())
            view.InvokeRPC("threshold.SeaGateLanded", jump, player.GetPlayerID());
    }

    private static void Land()
    {
        Holding = false;
        shieldOnLanding = true;
        landedAboard = false;
    }

    /// <summary>Death or logout ends a hold; the teleport, if any, goes on as the game's.</summary>
    internal static void End() => Holding = false;

    public static void Clear()
    {
        Holding = false;
        boarded = null;
        shieldOnLanding = false;
        lastJump = 0;
        grant = default;
    }
}
