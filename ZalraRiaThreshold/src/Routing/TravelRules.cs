/*
 * Turns a chosen Route and the traveller's state into a TravelPlan. Decide lets only travel routes
 * with a target through, then applies the world key, the boss block, the carry rules and the fuel
 * rules in that order. CarryRules decides whether the load may pass, based on the ore policy and
 * the entered and destination portals. FuelRules works out the fuel cost. TextKey maps each
 * refusal to its message key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Localization;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Routing
{
    public sealed class TravelFacts
    {
        /// <summary>
        /// This constructor uses FromStoneToWood as the ore policy.
        /// </summary>
        public TravelFacts(Route route, bool noPortalsKey, bool bossBlocked, bool inventoryHardBlocked, bool inventoryTeleportable, bool enteredAllowsAllItems, bool ignoreRestrictionsCheat, bool fuelEnabled, int fuelAmount, int fuelCarried)
            : this(route, noPortalsKey, bossBlocked, inventoryHardBlocked, inventoryTeleportable, enteredAllowsAllItems, ignoreRestrictionsCheat, fuelEnabled, fuelAmount, fuelCarried, OreTransportMode.FromStoneToWood)
        {
        }

        public TravelFacts(Route route, bool noPortalsKey, bool bossBlocked, bool inventoryHardBlocked, bool inventoryTeleportable, bool enteredAllowsAllItems, bool ignoreRestrictionsCheat, bool fuelEnabled, int fuelAmount, int fuelCarried, OreTransportMode oreTransport)
        {
            Route = route;
            NoPortalsKey = noPortalsKey;
            BossBlocked = bossBlocked;
            InventoryHardBlocked = inventoryHardBlocked;
            InventoryTeleportable = inventoryTeleportable;
            EnteredAllowsAllItems = enteredAllowsAllItems;
            IgnoreRestrictionsCheat = ignoreRestrictionsCheat;
            FuelEnabled = fuelEnabled;
            FuelAmount = fuelAmount;
            FuelCarried = fuelCarried;
            OreTransport = oreTransport;
        }

        public Route Route { get; }
        public bool NoPortalsKey { get; }
        public bool BossBlocked { get; }
        public bool InventoryHardBlocked { get; }
        public bool InventoryTeleportable { get; }
        public bool EnteredAllowsAllItems { get; }
        public bool IgnoreRestrictionsCheat { get; }
        public bool FuelEnabled { get; }
        public int FuelAmount { get; }
        public int FuelCarried { get; }
        public OreTransportMode OreTransport { get; }
    }

    public readonly struct TravelPlan
    {
        public TravelPlan(TravelRefusal refusal, PortalEntry target, FuelCheck fuel)
        {
            Refusal = refusal;
            Target = target;
            Fuel = fuel;
        }

        public TravelRefusal Refusal { get; }
        public PortalEntry Target { get; }
        public FuelCheck Fuel { get; }
        /// <summary>
        /// Both must hold; the refusal paths leave the target null.
        /// </summary>
        public bool Go => Refusal == TravelRefusal.None && Target != null;
    }

    public static class TravelRules
    {
        public static PortalEntry CurrentTarget(PortalEntry selected, IEnumerable<PortalEntry> current)
        {
            // Looks up the selected portal by Id in a fresh list and returns null if it is gone.
            // Neither argument may be null.
            return current.FirstOrDefault(portal => portal.Id.Equals(selected.Id));
        }

        public static TravelPlan Decide(TravelFacts facts)
        {
            if (facts == null) throw new ArgumentNullException(nameof(facts));
            var none = new FuelCheck(FuelOutcome.NotNeeded, 0, 0);
            Route route = facts.Route;
            // Only the two travel kinds with a target go on. A Refused route becomes SamePortal,
            // or NoAccess for any other reason. Vanilla and OpenPicker become NoDestination.
            switch (route.Kind)
            {
                case RouteKind.TravelToDestination:
                case RouteKind.TravelToHub:
                    if (route.Target == null) return new TravelPlan(TravelRefusal.NoDestination, null, none);
                    break;
                case RouteKind.Refused:
                    return new TravelPlan(route.Refusal == RouteRefusal.SamePortal ? TravelRefusal.SamePortal : TravelRefusal.NoAccess, null, none);
                default:
                    return new TravelPlan(TravelRefusal.NoDestination, null, none);
            }
            PortalEntry target = route.Target;
            // The first failing check wins. Example: a boss block plus too little fuel yields
            // BossBlocked, and the fuel is never checked.
            if (facts.NoPortalsKey) return new TravelPlan(TravelRefusal.WorldBlocked, null, none);
            if (facts.BossBlocked) return new TravelPlan(TravelRefusal.BossBlocked, null, none);
            // The destination's own item rule comes from the target portal.
            if (facts.InventoryHardBlocked || !CarryRules.Allowed(facts.InventoryTeleportable, facts.EnteredAllowsAllItems, target.AllowsAllItems, facts.OreTransport, facts.IgnoreRestrictionsCheat))
                return new TravelPlan(TravelRefusal.Carry, null, none);
            FuelCheck fuel = FuelRules.Check(facts.FuelEnabled, facts.FuelAmount, facts.FuelCarried, facts.IgnoreRestrictionsCheat);
            // A fuel refusal still carries the check, so Missing can be shown to the player.
            return fuel.Outcome == FuelOutcome.NotEnough
                ? new TravelPlan(TravelRefusal.Fuel, null, fuel)
                : new TravelPlan(TravelRefusal.None, target, fuel);
        }

        public static bool BossBlocked(bool noBossPortalsKey, bool bossEvent, float activeBosses)
        {
            // Travel is blocked only when the boss-portal key is set and either a boss event runs
            // or any boss is active.
            return noBossPortalsKey && (bossEvent || activeBosses > 0f);
        }

        public static MapPoint ExitPoint(MapPoint destination, float yaw, float exitDistance)
        {
            // Yaw is in degrees with 0 facing +Z. Example: yaw 180 at distance 3 gives Z−3, and Y
            // is raised by 1.
            double angle = yaw * Math.PI / 180.0;
            return new MapPoint(
                (float)(destination.X + Math.Sin(angle) * exitDistance),
                destination.Y + 1f,
                (float)(destination.Z + Math.Cos(angle) * exitDistance));
        }

        public static string TextKey(TravelRefusal refusal)
        {
            switch (refusal)
            {
                case TravelRefusal.NoAccess: return ThresholdTextKeys.Refusal(RouteRefusal.NoAccess);
                case TravelRefusal.SamePortal: return ThresholdTextKeys.Refusal(RouteRefusal.SamePortal);
                case TravelRefusal.WorldBlocked: return "$msg_blocked";
                case TravelRefusal.BossBlocked: return "$msg_blockedbyboss";
                case TravelRefusal.Carry: return ThresholdTextKeys.CarryBlocked;
                case TravelRefusal.Fuel: return ThresholdTextKeys.FuelNotEnough;
                // None and NoDestination give an empty key.
                default: return "";
            }
        }
    }

    public static class CarryRules
    {
        public static bool Allowed(bool inventoryTeleportable, bool enteredAllowsAllItems, bool ignoreRestrictionsCheat)
        {
            // The short form treats the destination as not allowing all items and uses
            // FromStoneToWood.
            return Allowed(inventoryTeleportable, enteredAllowsAllItems, false, OreTransportMode.FromStoneToWood, ignoreRestrictionsCheat);
        }

        public static bool Allowed(bool inventoryTeleportable, bool enteredAllowsAllItems, bool destinationAllowsAllItems, OreTransportMode policy, bool ignoreRestrictionsCheat)
        {
            // A teleportable load or the cheat passes before the ore policy is read.
            if (inventoryTeleportable || ignoreRestrictionsCheat) return true;
            // The policy is normalised first. Blocked always refuses, StoneToStone needs both
            // portals to allow all items, and All always passes. Any other mode, such as
            // FromStoneToWood, depends only on the entered portal.
            switch (ThresholdSettings.General.OreTransport.Normalize(policy))
            {
                case OreTransportMode.Blocked:
                    return false;
                case OreTransportMode.StoneToStone:
                    return enteredAllowsAllItems && destinationAllowsAllItems;
                case OreTransportMode.All:
                    return true;
                default:
                    return enteredAllowsAllItems;
            }
        }

        public static bool Teleportable(bool gameTeleportable, IEnumerable<string> restrictedCarried, bool listCheat, string listedItems)
        {
            // When the game refuses the load, the list cheat can still pass it, but only if at
            // least one restricted item is carried and every one is listed. An empty or null
            // carried list gives false.
            if (gameTeleportable) return true;
            if (!listCheat || restrictedCarried == null) return false;
            var carried = restrictedCarried.ToList();
            return carried.Count > 0 && Unlisted(carried, listedItems).Count == 0;
        }

        public static IReadOnlyList<string> Unlisted(IEnumerable<string> restrictedCarried, string listedItems)
        {
            // Listed names are split on commas after NameList, and matching is ordinal, so it is
            // case-sensitive.
            var listed = new HashSet<string>(ThresholdSettings.NameList(listedItems ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.Ordinal);
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var extra = new List<string>();
            foreach (string source in restrictedCarried ?? Enumerable.Empty<string>())
            {
                string name = (source ?? "").Trim();
                // Null names count as empty, and names are trimmed. Each unlisted name is reported
                // once, in the order first seen.
                if (!listed.Contains(name) && seen.Add(name)) extra.Add(name);
            }
            return extra;
        }
    }

    public readonly struct FuelCheck
    {
        public FuelCheck(FuelOutcome outcome, int amount, int missing)
        {
            Outcome = outcome;
            Amount = amount;
            Missing = missing;
        }

        public FuelOutcome Outcome { get; }
        public int Amount { get; }
        public int Missing { get; }
    }

    public static class FuelRules
    {
        /// <summary>
        /// Disabled fuel or the cheat costs nothing. Otherwise the amount is normalised and
        /// negative carried counts as 0. Example: a need of 3 with 1 carried gives NotEnough with 3
        /// needed and 2 missing; 3 or more carried gives Consume 3.
        /// </summary>
        public static FuelCheck Check(bool enabled, int amount, int carried, bool ignoreRestrictionsCheat)
        {
            if (!enabled || ignoreRestrictionsCheat)
                return new FuelCheck(FuelOutcome.NotNeeded, 0, 0);
            int need = ThresholdSettings.Fuel.FuelAmount.Normalize(amount);
            int have = Math.Max(0, carried);
            return have < need
                ? new FuelCheck(FuelOutcome.NotEnough, need, need - have)
                : new FuelCheck(FuelOutcome.Consume, need, 0);
        }
    }
}
