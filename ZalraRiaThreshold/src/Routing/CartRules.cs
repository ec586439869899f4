/*
 * Decides what happens to an attached cart when its traveller uses a portal, and where the cart
 * lands. Decide checks the facts in a fixed order and passes the load check on to CarryRules.
 * Place puts the cart a fixed distance ahead along the exit yaw. Settle then sets its height
 * against a probed floor, using the same step limits as tames.
 */
using System;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;
namespace ZalraRia.Threshold.Routing
{
    public readonly struct CartFacts
    {
        public CartFacts(bool attached, bool enabled, bool ownedAndClosed, bool loadHardBlocked, bool loadTeleportable, bool enteredAllowsAllItems, bool destinationAllowsAllItems, OreTransportMode oreTransport, bool ignoreRestrictionsCheat)
        {
            Attached = attached;
            Enabled = enabled;
            OwnedAndClosed = ownedAndClosed;
            LoadHardBlocked = loadHardBlocked;
            LoadTeleportable = loadTeleportable;
            EnteredAllowsAllItems = enteredAllowsAllItems;
            DestinationAllowsAllItems = destinationAllowsAllItems;
            OreTransport = oreTransport;
            IgnoreRestrictionsCheat = ignoreRestrictionsCheat;
        }

        public bool Attached { get; }
        public bool Enabled { get; }
        public bool OwnedAndClosed { get; }
        public bool LoadHardBlocked { get; }
        public bool LoadTeleportable { get; }
        public bool EnteredAllowsAllItems { get; }
        public bool DestinationAllowsAllItems { get; }
        public OreTransportMode OreTransport { get; }
        public bool IgnoreRestrictionsCheat { get; }
    }

    public static class CartRules
    {
        public const float Ahead = 5f;
        public const float Lift = 0.3f;

        /// <summary>
        /// The first failing check wins. A detached cart gives None before anything else is read,
        /// and a disabled one gives StayOff even when the cart is busy or its load is blocked.
        /// </summary>
        public static CartOutcome Decide(CartFacts facts)
        {
            if (!facts.Attached) return CartOutcome.None;
            if (!facts.Enabled) return CartOutcome.StayOff;
            if (!facts.OwnedAndClosed) return CartOutcome.StayBusy;
            return facts.LoadHardBlocked || !CarryRules.Allowed(facts.LoadTeleportable, facts.EnteredAllowsAllItems, facts.DestinationAllowsAllItems, facts.OreTransport, facts.IgnoreRestrictionsCheat)
                ? CartOutcome.Refuse
                : CartOutcome.Bring;
        }

        public static MapPoint Place(MapPoint anchor, float yaw)
        {
            double angle = yaw * Math.PI / 180d;
            // Yaw is in degrees, with 0 facing +Z. At yaw 0 the cart goes to Z+5; at yaw 90 it
            // goes to X+5. Height is left for Settle.
            return new MapPoint((float)(anchor.X + Math.Sin(angle) * Ahead), anchor.Y, (float)(anchor.Z + Math.Cos(angle) * Ahead));
        }

        public static MapPoint Settle(MapPoint spot, MapPoint traveller, float? floor)
        {
            // A floor counts only if it is finite and lies from 4 below to 2 above the traveller.
            // Example: with the traveller at Y 10, a floor at 11.5 gives Y 11.8, while a floor at
            // 13 or no floor gives Y 10.5.
            return floor is float level && !float.IsNaN(level) && !float.IsInfinity(level) && level <= traveller.Y + TameRules.MaxStepUp && level >= traveller.Y - TameRules.MaxStepDown
                ? new MapPoint(spot.X, level + Lift, spot.Z)
                : new MapPoint(spot.X, traveller.Y + 0.5f, spot.Z);
        }
    }
}
