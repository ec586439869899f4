/*
 * Tests the pure rules for bringing a cart, moving following tames along with the player, and
 * timing a jump. T builds a tame that is tamed, following and alive at height 10 unless a flag
 * says otherwise. Near compares points rounded to three decimals.
 */
namespace ThresholdTests.Core;

public class CartTameJumpTests
{
    private static readonly MapPoint Origin = new(0, 10, 0);

    private static TameCandidate T(int id, float x, float z, float y = 10, bool tamed = true, bool follows = true, bool dead = false)
        => new(id, new MapPoint(x, y, z), tamed, follows, dead);

    private static void Near(float x, float y, float z, MapPoint p)
        => Assert.Equal(new[] { x, y, z }.Select(v => MathF.Round(v, 3)), new[] { p.X, p.Y, p.Z }.Select(v => MathF.Round(v, 3)));

    /// <summary>
    /// Each row differs from the final Bring row in exactly one flag. The rows show that an
    /// unattached cart gives None before any other check, and that the fourth and sixth flags both
    /// lead to Refuse.
    /// </summary>
    [Theory]
    [InlineData(false, true, true, false, true, CartOutcome.None)]
    [InlineData(true, false, true, false, true, CartOutcome.StayOff)]
    [InlineData(true, true, false, false, true, CartOutcome.StayBusy)]
    [InlineData(true, true, true, true, true, CartOutcome.Refuse)]
    [InlineData(true, true, true, false, false, CartOutcome.Refuse)]
    [InlineData(true, true, true, false, true, CartOutcome.Bring)]
    public void Cart_decision(bool attached, bool enabled, bool owned, bool hard, bool entered, CartOutcome outcome)
        => Assert.Equal(outcome, CartRules.Decide(new CartFacts(attached, enabled, owned, hard, false, entered, false, OreTransportMode.FromStoneToWood, false)));

    [Fact]
    public void Cart_lands_ahead_on_a_floor()
    {
        // Facing 90° places the cart 5 ahead along +x. A floor 2 above the origin is used with 0.3
        // added. A floor 2.5 above is not used, and the cart lands at the origin height plus 0.5.
        Near(5, 10, 0, CartRules.Place(Origin, 90f));
        Near(5, 12.3f, 0, CartRules.Settle(new MapPoint(5, 0, 0), Origin, 12f));
        Near(5, 10.5f, 0, CartRules.Settle(new MapPoint(5, 0, 0), Origin, 12.5f));
    }

    [Fact]
    public void Following_tames_in_reach_come_nearest_first()
    {
        // Tames 5, 6 and 7 fail a flag. Tame 3 is about 10.6 away in 3D, which is past the 10
        // reach. Tame 8 is cut by the count of 3. Tames 4 and 9 are both 3 away, and 4 comes first
        // although 9 is listed first.
        var tames = new[] { T(9, 3, 0), T(4, 0, 3), T(2, 1, 0), T(3, 7, 0, y: 18), T(5, 1, 0, tamed: false), T(6, 1, 0, follows: false), T(7, 1, 0, dead: true), T(8, 9, 0) };
        Assert.Equal(new[] { 2, 4, 9 }, TameRules.Select(tames, Origin, 10f, 3));
    }

    [Fact]
    public void Tame_reach_and_count_clamp()
        => Assert.Equal(new[] { 1 }, TameRules.Select(new[] { T(1, 0.5f, 0), T(2, 0.9f, 0), T(3, 2, 0) }, Origin, 0f, 0));

    [Fact]
    public void Tames_fan_in_rows_of_six()
    {
        // Six tames fan from −75° to +75° at radius 2.5. Index 6 starts a second row at radius 5,
        // and a lone tame in that row sits at the centre.
        Near(0, 10, 2.5f, TameRules.Place(Origin, 0f, 0, 1));
        Near(-2.5f * MathF.Sin(75f * MathF.PI / 180), 10, 2.5f * MathF.Cos(75f * MathF.PI / 180), TameRules.Place(Origin, 0f, 0, 6));
        Near(-5f * MathF.Sin(75f * MathF.PI / 180), 10, 5f * MathF.Cos(75f * MathF.PI / 180), TameRules.Place(Origin, 0f, 6, 8));
        Near(0, 10, 5f, TameRules.Place(Origin, 0f, 6, 7));
    }

    [Fact]
    public void Tames_settle_on_a_near_floor_and_land_within_six()
    {
        // A floor 2 below the origin is used as it is, while a floor at 5 returns the origin
        // itself. Landed measures horizontal distance only: 6 counts at any height, but (4.5, 4.5)
        // is about 6.36 away and does not.
        Near(1, 8, 1, TameRules.Settle(new MapPoint(1, 0, 1), Origin, 8f));
        Assert.Equal(Origin, TameRules.Settle(new MapPoint(1, 0, 1), Origin, 5f));
        Assert.True(TameRules.Landed(new MapPoint(6, 90, 0), new MapPoint(0, 0, 0)));
        Assert.False(TameRules.Landed(new MapPoint(4.5f, 0, 4.5f), new MapPoint(0, 0, 0)));
    }

    [Theory]
    [InlineData(5000f, 10000f, 2f, 5f)]
    [InlineData(30000f, 10000f, 2f, 8f)]
    [InlineData(10f, 0f, 2f, 8f)]
    [InlineData(0f, 10000f, 12f, 8f)]
    public void Jump_time_scales_with_distance(float metres, float range, float shortest, float seconds)
        => Assert.Equal(seconds, JumpRules.Seconds(metres, range, shortest), 3);

    [Theory]
    [InlineData(0f, 0.1f, 1f, 0.7f)]
    [InlineData(1.9f, 0.1f, 1f, 2f)]
    [InlineData(2f, 0.1f, 1f, 2.7f)]
    [InlineData(7.9f, 0.1f, 1f, 8f)]
    [InlineData(1f, 0.1f, 8f, 1f)]
    public void Jump_timer_lands_in_planned_time(float timer, float dt, float seconds, float after)
        => Assert.Equal(after, JumpRules.Step(timer, dt, seconds), 3);

    [Theory]
    [InlineData(7.99f, 1f, false, 7.85f)]
    [InlineData(7.99f, 1f, true, 7.99f)]
    public void Landing_is_held_until_settled(float timer, float since, bool settled, float after)
        => Assert.Equal(after, JumpRules.HoldLanding(timer, 0.1f, since, settled), 3);
}
