/*
 * Checks the pure routing rules. RouteTable.Decide turns a portal action and its facts into a
 * Route. TravelRules.Decide turns that Route, together with world, boss, carry and fuel facts,
 * into a TravelPlan. CarryRules, FuelRules and TravelRules.BossBlocked are probed directly. The
 * two helpers give every fact a default, so each test names only what it varies, and the travel
 * checks run in a fixed order where each refusal hides the checks after it.
 */
namespace ThresholdTests.Core;

using static Make;

public class RoutingTests
{
    /// <summary>
    /// Src is an ordinary portal and Home is a hub 49 units from it. These two are the only known
    /// portals in every route decision, so Src serves both as the source and as a target that can
    /// be picked.
    /// </summary>
    private static readonly PortalEntry Src = Portal("Src", x: 1), Home = Portal(hub: "Home", x: 50);

    /// <summary>
    /// Every route is judged for viewer AccessViewer(5, false) over Src and Home. The home text
    /// defaults to 50/0/0, which matches Home's x of 50 and lets ReturnToHub find Home unless a
    /// test passes another value.
    /// </summary>
    private static Route Decide(PortalAction action, PortalEntry dest = null, PortalEntry src = null, bool active = true,
        ReturnToHubMode mode = ReturnToHubMode.Always, bool paired = false, string home = "50/0/0")
        => RouteTable.Decide(new RouteFacts(action, active, src ?? Src, paired, mode, dest, new[] { Src, Home }, new AccessViewer(5, false), true, home));

    /// <summary>
    /// The fuel-needed fact is derived as amount &gt; 0, so the default amount of 0 asks for no
    /// fuel. With amount 3 and carried 1, the plan reports 2 missing.
    /// </summary>
    private static TravelPlan Travel(Route route, bool world = false, bool boss = false, bool hard = false, bool ok = true, bool cheat = false,
        int amount = 0, int carried = 0, bool entered = false, OreTransportMode ore = OreTransportMode.FromStoneToWood)
        => TravelRules.Decide(new TravelFacts(route, world, boss, hard, ok, entered, cheat, amount > 0, amount, carried, ore));

    [Fact]
    public void Vanilla_unless_active_and_entered()
    {
        // Routing is left to the game when inactive and for any action other than entering. Only
        // an active Enter opens the picker.
        Assert.Equal(RouteKind.Vanilla, Decide(PortalAction.Enter, active: false).Kind);
        Assert.Equal(RouteKind.Vanilla, Decide(PortalAction.Use).Kind);
        Assert.Equal(RouteKind.OpenPicker, Decide(PortalAction.Enter).Kind);
    }

    [Fact]
    public void Pick_travels_refuses_or_falls_back()
    {
        var dest = Portal("Dest");
        // A picked destination comes back as the very same instance. Picking with no destination
        // falls back to the game, and picking the source itself is refused.
        Assert.Same(dest, Decide(PortalAction.Pick, dest).Target);
        Assert.Equal(RouteKind.Vanilla, Decide(PortalAction.Pick).Kind);
        Assert.Equal(RouteRefusal.SamePortal, Decide(PortalAction.Pick, Src).Refusal);
        // Viewer 5 does not own a private portal of owner 6, so the pick is refused for access
        // instead of being passed to the game.
        Route denied = Decide(PortalAction.Pick, Portal("P", mode: AccessMode.Private, owner: 6));
        Assert.Equal((RouteKind.Refused, RouteRefusal.NoAccess), (denied.Kind, denied.Refusal));
    }

    [Theory]
    [InlineData(ReturnToHubMode.Always, true, RouteKind.TravelToHub)]
    [InlineData(ReturnToHubMode.UnpairedOnly, false, RouteKind.TravelToHub)]
    [InlineData(ReturnToHubMode.UnpairedOnly, true, RouteKind.Vanilla)]
    [InlineData(ReturnToHubMode.Off, false, RouteKind.Vanilla)]
    public void Return_to_hub_follows_its_mode(ReturnToHubMode mode, bool paired, RouteKind kind)
    {
        Route route = Decide(PortalAction.ReturnToHub, mode: mode, paired: paired);
        // Target is Home only when the route travels to the hub and is null when it falls back, so
        // one tuple checks both cases.
        Assert.Equal((kind, kind == RouteKind.TravelToHub ? Home : null), (route.Kind, route.Target));
    }

    [Fact]
    public void Return_needs_a_usable_home()
    {
        // A source that is itself a hub, or a home text that names no known portal, leaves
        // ReturnToHub to the game.
        Assert.Equal(RouteKind.Vanilla, Decide(PortalAction.ReturnToHub, src: Portal(hub: "O", x: 9)).Kind);
        Assert.Equal(RouteKind.Vanilla, Decide(PortalAction.ReturnToHub, home: "9/9/9").Kind);
    }

    [Fact]
    public void Travel_needs_a_travel_route()
    {
        // A picker route has no target, so travel refuses it. A refused route's reason carries
        // over as the matching travel refusal.
        Assert.Equal(TravelRefusal.NoDestination, Travel(Route.Picker).Refusal);
        Assert.Equal(TravelRefusal.SamePortal, Travel(Route.Refuse(RouteRefusal.SamePortal)).Refusal);
        Assert.Equal(TravelRefusal.NoAccess, Travel(Route.Refuse(RouteRefusal.NoAccess)).Refusal);
    }

    [Theory]
    [InlineData(true, true, true, TravelRefusal.WorldBlocked)]
    [InlineData(false, true, true, TravelRefusal.BossBlocked)]
    [InlineData(false, false, true, TravelRefusal.Carry)]
    [InlineData(false, false, false, TravelRefusal.Fuel)]
    public void Travel_checks_world_boss_carry_then_fuel(bool world, bool boss, bool hard, TravelRefusal refusal)
    {
        // Each row clears the flag before it to expose the next check. With every block off, 3
        // fuel needed against 1 carried leaves 2 missing.
        TravelPlan plan = Travel(Route.To(Home), world, boss, hard, amount: 3, carried: 1);
        Assert.Equal((refusal, false), (plan.Refusal, plan.Go));
        if (refusal == TravelRefusal.Fuel) Assert.Equal((3, 2), (plan.Fuel.Amount, plan.Fuel.Missing));
    }

    [Fact]
    public void A_clear_trip_goes_with_the_fuel_to_consume()
    {
        // Carrying exactly the amount needed lets the trip go, with Home as target and the full 2
        // to consume.
        TravelPlan plan = Travel(Route.ToHub(Home), amount: 2, carried: 2);
        Assert.Equal((true, Home, FuelOutcome.Consume, 2), (plan.Go, plan.Target, plan.Fuel.Outcome, plan.Fuel.Amount));
    }

    [Fact]
    public void Cheat_waives_all_but_hard_blocks()
    {
        // Cheating still hits a hard carry block. It does waive a soft carry refusal (ok false)
        // and the fuel, which is then reported as not needed.
        Assert.Equal(TravelRefusal.Carry, Travel(Route.To(Home), hard: true, cheat: true).Refusal);
        TravelPlan plan = Travel(Route.To(Home), ok: false, cheat: true, amount: 5);
        Assert.Equal((true, FuelOutcome.NotNeeded), (plan.Go, plan.Fuel.Outcome));
    }

    [Fact]
    public void Stone_to_stone_judges_the_target_portal()
    {
        // Under StoneToStone with the entered flag set, the outcome depends on the target. The
        // stone portal S lets the trip go; the wood Home does not.
        Assert.True(Travel(Route.To(Portal("S", stone: true)), ok: false, entered: true, ore: OreTransportMode.StoneToStone).Go);
        Assert.False(Travel(Route.To(Home), ok: false, entered: true, ore: OreTransportMode.StoneToStone).Go);
    }

    /// <summary>
    /// Blocked refuses even when both flags hold, and StoneToStone needs the destination flag.
    /// FromStoneToWood passes on the entered flag alone, All passes with neither flag, and an
    /// undefined mode value refuses.
    /// </summary>
    [Theory]
    [InlineData(true, true, OreTransportMode.Blocked, false)]
    [InlineData(true, false, OreTransportMode.StoneToStone, false)]
    [InlineData(true, false, OreTransportMode.FromStoneToWood, true)]
    [InlineData(false, true, OreTransportMode.FromStoneToWood, false)]
    [InlineData(false, false, OreTransportMode.All, true)]
    [InlineData(false, true, (OreTransportMode)99, false)]
    public void Ore_follows_the_transport_mode(bool entered, bool dest, OreTransportMode mode, bool allowed)
        => Assert.Equal(allowed, CarryRules.Allowed(false, entered, dest, mode, false));

    /// <summary>
    /// Items the game already allows pass outright. Otherwise the list counts only when cheating:
    /// entries are trimmed and every carried item must be listed. Carrying nothing does not pass
    /// through the list.
    /// </summary>
    [Theory]
    [InlineData(true, "", false, "", true)]
    [InlineData(false, "Iron", false, "Iron", false)]
    [InlineData(false, "Iron,Tin", true, " Iron, Tin ", true)]
    [InlineData(false, "Iron,Wood", true, "Iron", false)]
    [InlineData(false, "", true, "Iron", false)]
    public void Listed_items_pass_only_when_all_are_listed(bool game, string carried, bool cheat, string listed, bool passes)
        => Assert.Equal(passes, CarryRules.Teleportable(game, carried.Split(',', StringSplitOptions.RemoveEmptyEntries), cheat, listed));

    [Fact]
    public void Fuel_amount_clamps()
    {
        // Fuel that is not needed reports NotNeeded whatever the amount, and a needed amount of 0
        // is NotEnough. An amount of 99 clamps to 50 and carried -4 counts as none, so all 50 are
        // missing.
        Assert.Equal(FuelOutcome.NotNeeded, FuelRules.Check(false, 3, 0, false).Outcome);
        Assert.Equal(FuelOutcome.NotEnough, FuelRules.Check(true, 0, 0, false).Outcome);
        FuelCheck high = FuelRules.Check(true, 99, -4, false);
        Assert.Equal((FuelOutcome.NotEnough, 50, 50), (high.Outcome, high.Amount, high.Missing));
    }

    /// <summary>
    /// Only the world key together with a positive active value blocks. A boss event without the
    /// key never blocks.
    /// </summary>
    [Theory]
    [InlineData(true, false, 1f, true)]
    [InlineData(true, false, 0f, false)]
    [InlineData(false, true, 1f, false)]
    public void Bosses_block_only_under_the_world_key(bool key, bool bossEvent, float active, bool blocked)
        => Assert.Equal(blocked, TravelRules.BossBlocked(key, bossEvent, active));
}
