using System.Collections.Generic;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Routing;
using HarmonyLib;

namespace ZalraRia.Threshold.Runtime.Travel;

/// <summary>
/// Hitched carts follow a jump. Departure detaches the cart and holds it at the exit;
/// after arrival the exact ZDO/instance settles the cart beside the player.
/// </summary>
public static class ThresholdCarts
{
    /// <summary>How long a sent cart waits for its player before it is left in place, seconds.</summary>
    private const float GiveUpSeconds = 120f;

    private static MapPoint exit;
    private static float yaw;
    private static float startedAt;
    private static ZDOID pending = ZDOID.None;
    private static readonly List<(UnityEngine.Rigidbody body, bool kinematic)> held = new();

    /// <summary>The cart in flight, or none.</summary>
    public static ZDOID Pending => pending;

    /// <summary>Whether carts may follow a jump.</summary>
    public static bool Enabled(ThresholdConfig settings) =>
        settings != null && ThresholdModules.ExtrasActive() && settings.Get<bool>(ThresholdSettings.Tames.BringCarts);

    /// <summary>Refuses opening or claiming the cart while it is in flight.</summary>
    public static void Patch(Harmony harmony)
    {
        harmony.Patch(
            AccessTools.Method(typeof(Container), "RPC_RequestOpen", new[] { typeof(long), typeof(long) }),
            prefix: new HarmonyMethod(typeof(ThresholdCarts), nameof(BeforeRequestOpen)));
        harmony.Patch(
            AccessTools.Method(typeof(Vagon), "RPC_RequestOwn", new[] { typeof(long) }),
            prefix: new HarmonyMethod(typeof(ThresholdCarts), nameof(BeforeRequestOwn)));
    }

    /// <summary>The player's cart, or null.</summary>
    public static Vagon Pulled(Player player)
    {
        if (player == null) return null;
        foreach (var cart in Vagon.m_instances)
        {
            if (cart != null && cart.IsAttached(player)) return cart;
        }

        return null;
    }

    /// <summary>Applies the decision rules to one cart.</summary>
    public static CartOutcome Decide(Vagon cart, ThresholdConfig settings, bool enteredAllowsAllItems,
        bool destinationAllowsAllItems, System.Func<Inventory, bool> teleportable)
    {
        var netView = cart != null ? cart.m_nview : null;
        var container = cart != null ? cart.m_container : null;
        var inventory = container != null ? container.GetInventory() : null;
        bool present = cart != null;
        bool claimed = netView != null && netView.IsValid() && netView.IsOwner() &&
                       container != null && inventory != null && !container.IsInUse();
        // A cart whose load passes the strict check is unrestricted; one that does not is hard
        // blocked. The caller's teleportable check decides separately.
        bool unrestricted = claimed && inventory.IsTeleportable(true);

        // Whether the load may travel is judged by the caller's check, which knows the request's scope.
        var outcome = CartRules.Decide(new CartFacts(
            present,
            Enabled(settings),
            claimed,
            claimed && !unrestricted,
            claimed && teleportable(inventory),
            enteredAllowsAllItems,
            destinationAllowsAllItems,
            settings.Get<OreTransportMode>(ThresholdSettings.General.OreTransport),
            settings.IgnoreTeleportRestrictions));

        if (present) Plugin.Log?.Debug("Threshold carts: " + outcome + (inventory != null ? " (" + inventory.NrOfItems() + " stacks)" : ""));
        return outcome;
    }

    /// <summary>Stores the in-flight state and detaches the player for the jump.</summary>
    public static void Begin(Vagon cart, MapPoint exitPoint, float exitYaw)
    {
        // Any earlier flight is cleared first, and held bodies are given back their flags, so only
        // one cart is ever pending.
        Reset();
        var netView = cart != null ? cart.m_nview : null;
        // Without ownership the ZDO writes below would not stick, so an unowned cart is not sent.
        if (cart == null || netView == null || !netView.IsValid() || !netView.IsOwner()) return;

        exit = exitPoint;
        yaw = exitYaw;
        startedAt = UnityEngine.Time.time;
        // Detach comes before the move so the pulling player is not dragged to the exit with it.
        cart.Detach();
        var sent = CartRules.Place(exitPoint, exitYaw);
        var place = new UnityEngine.Vector3(sent.X, sent.Y, sent.Z);
        var turn = UnityEngine.Quaternion.Euler(0f, exitYaw, 0f);
        // The built cart is moved and held: its root and every body move as one.
        Move(cart, place, turn, hold: true);
        var zdo = netView.GetZDO();
        // The ZDO carries the new place too, so a client that rebuilds the cart from streaming
        // sees it at the exit.
        zdo.SetPosition(place);
        zdo.SetRotation(turn);
        pending = zdo.m_uid;
        Plugin.Log?.Debug("Threshold carts: " + pending + " sent to " + place.ToString("F1"));
    }

    /// <summary>
    /// Runs every frame on the receiving client. When the jump has ended with the
    /// player over the exit, sets the cart down beside them; the give-up bound leaves
    /// it in place when the player is gone, dead or the jump takes too long.
    /// </summary>
    public static void Tick()
    {
        if (pending == ZDOID.None) return;

        var player = Player.m_localPlayer;
        // Give-up is measured from Begin; after 120 s the cart stays beside the destination
        // portal.
        if (player == null || player.IsDead() || UnityEngine.Time.time - startedAt > GiveUpSeconds)
        {
            Plugin.Log?.Debug("Threshold carts: " + pending + " left at the destination portal (player gone, dead or the jump timed out).");
            Reset();
            return;
        }
        if (player.IsTeleporting()) return; // still behind the curtain

        try
        {
            var position = player.transform.position;
            var here = new MapPoint(position.x, position.y, position.z);
            if (TameRules.Landed(here, exit)) SetDown(here);
            else Plugin.Log?.Debug("Threshold carts: the player is not over the exit; " + pending + " stays beside the destination portal.");
        }
        catch (System.Exception e) { Plugin.Log?.Warning("Threshold carts: set-down failed: " + e.GetType().Name + ": " + e.Message); }
        // Every finished attempt ends the flight, whether it placed the cart, skipped it or
        // failed.
        Reset();
    }

    private static void SetDown(MapPoint landed)
    {
        var objects = ZDOMan.instance;
        var zdo = objects != null ? objects.GetZDO(pending) : null;
        if (zdo == null || !zdo.IsValid())
        {
            Plugin.Log?.Debug("Threshold carts: " + pending + " no longer exists.");
            return;
        }

        long mine = ZDOMan.GetSessionID();
        var spawned = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(zdo) : null;
        var cart = spawned != null ? spawned.GetComponent<Vagon>() : null;
        bool inUse = cart != null && cart.m_container != null && cart.m_container.IsInUse();
        // Precedence: (owned by someone else) OR open; an unowned ZDO is taken over below.
        if (zdo.HasOwner() && zdo.GetOwner() != mine || inUse)
        {
            Plugin.Log?.Debug("Threshold carts: " + pending + " is another player's now or open; left where it is.");
            return;
        }

        var placed = CartRules.Place(landed, yaw);
        float? floor = ZoneSystem.instance != null && ZoneSystem.instance.FindFloor(
            new UnityEngine.Vector3(placed.X, TameRules.ProbeHeight(landed), placed.Z), out var height)
            ? height : null;
        var to = CartRules.Settle(placed, landed, floor);
        var place = new UnityEngine.Vector3(to.X, to.Y, to.Z);
        var turn = UnityEngine.Quaternion.Euler(0f, yaw, 0f);
        // Ownership is claimed before the writes so position and rotation are sent from this
        // client.
        zdo.SetOwner(mine);
        zdo.SetPosition(place);
        zdo.SetRotation(turn);
        if (cart != null) Move(cart, place, turn, hold: false);

        Plugin.Log?.Debug("Threshold carts: " + pending + " set down at " + place.ToString("F1") +
                          (cart != null ? " (loaded)" : " (rebuilt by streaming)"));
    }

    /// <summary>
    /// Moves one built cart rigidly: the root and every part's own body keep their offsets and orientations.
    /// While <paramref name="hold"/> is set the bodies are made kinematic and their first flag is remembered,
    /// so nothing of the built cart acts on the world or drifts away; otherwise each part's own flag is put
    /// back as it was.
    /// </summary>
    private static void Move(Vagon cart, UnityEngine.Vector3 to, UnityEngine.Quaternion turn, bool hold)
    {
        var transform = cart.transform;
        var from = transform.position;
        // Offsets are stored in the root's local frame so they can be rotated into the new turn.
        var undo = UnityEngine.Quaternion.Inverse(transform.rotation);
        var bodies = cart.GetComponentsInChildren<UnityEngine.Rigidbody>(true)
            .Where(body => body != null)
            .Select(body => (body, offset: undo * (body.position - from), orientation: undo * body.rotation))
            .ToList();

        transform.SetPositionAndRotation(to, turn);
        foreach (var (body, offset, orientation) in bodies)
        {
            // Only the first flag of each body is kept, so a second hold cannot record
            // kinematic=true as the body's own setting.
            if (hold && held.All(h => h.body != body)) held.Add((body, body.isKinematic));
            // Unity does not allow setting velocity on kinematic bodies.
            if (!body.isKinematic)
            {
                body.linearVelocity = UnityEngine.Vector3.zero;
                body.angularVelocity = UnityEngine.Vector3.zero;
            }

            body.transform.SetPositionAndRotation(to + turn * offset, turn * orientation);
            // Writing the body pose as well as the transform keeps physics from pulling the part
            // back to its old pose before the next sync.
            body.position = body.transform.position;
            body.rotation = body.transform.rotation;
            if (hold) body.isKinematic = true;
        }

        if (!hold) Release();
    }

    private static void Release()
    {
        foreach (var (body, kinematic) in held)
        {
            if (body != null) body.isKinematic = kinematic;
        }

        held.Clear();
    }

    private static bool Carried(ZNetView view) => pending != ZDOID.None && view != null &&
                                                  view.IsValid() && view.GetZDO().m_uid == pending;

    private static bool BeforeRequestOpen(Container __instance, long __0)
    {
        // Only the cart in flight is refused; every other container opens as usual.
        if (__instance == null || !Carried(__instance.m_nview)) return true;
        // Answers the requester with a refusal so their client does not sit waiting on the open.
        __instance.m_nview.InvokeRPC(__0, "RPC_OpenResponse", false);
        return false;
    }

    private static bool BeforeRequestOwn(Vagon __instance, long __0)
    {
        if (__instance == null || !Carried(__instance.m_nview)) return true;
        __instance.m_nview.InvokeRPC(__0, "RPC_RequestDenied");
        return false;
    }

    /// <summary>The player line for an outcome, empty when there is nothing to say.</summary>
    public static string Message(CartOutcome outcome) => outcome switch
    {
        CartOutcome.Refuse => ThresholdText.Text("cart_blocked"),
        CartOutcome.StayBusy => ThresholdText.Text("cart_stays"),
        _ => ""
    };

    /// <summary>Clears all state when the world unloads.</summary>
    public static void Reset()
    {
        Release();
        pending = ZDOID.None;
    }
}
