/*
 * Tests HubRules: who may create or clear a hub, how names are cleaned, and how PlanSet refuses or
 * plans a new hub, including which existing hubs it clears. Also tests HomeHub formatting, parsing
 * and resolving a stored home to a usable portal. Slots builds existing hubs keyed k0, k1 and so
 * on.
 */
namespace ThresholdTests.Core;

using static Make;

public class HubTests
{
    private static readonly AccessViewer Player = new(5, false);

    private static HubSlot[] Slots(params string[] names) => names.Select((n, i) => new HubSlot("k" + i, n)).ToArray();

    /// <summary>
    /// Creator 0 does not match actor 0, so an unrecorded creator grants nothing. Admins pass both
    /// the CreatorOrAdmin and AdminOnly rules.
    /// </summary>
    [Theory]
    [InlineData(HubEditing.Anyone, 0L, 5L, false, HubRefusal.None)]
    [InlineData(HubEditing.CreatorOrAdmin, 5L, 5L, false, HubRefusal.None)]
    [InlineData(HubEditing.CreatorOrAdmin, 0L, 0L, false, HubRefusal.NotCreatorOrAdmin)]
    [InlineData(HubEditing.CreatorOrAdmin, 6L, 5L, true, HubRefusal.None)]
    [InlineData(HubEditing.AdminOnly, 5L, 5L, false, HubRefusal.NotAdmin)]
    [InlineData(HubEditing.AdminOnly, 6L, 5L, true, HubRefusal.None)]
    public void Who_may_make_or_clear_a_hub(HubEditing mode, long creator, long actor, bool admin, HubRefusal refusal)
        => Assert.Equal(refusal, HubRules.MayEdit(mode, creator, new HubEditor(actor, admin)));

    [Fact]
    public void Hub_names_are_cleaned_and_cut_at_32()
    {
        // Each CR and LF becomes a space before trimming, so "\r\n" leaves two spaces between the
        // words.
        Assert.Equal("My  Hub", HubRules.NormalizeName("\t My\r\nHub \n"));
        // The cut at 32 lands on the space after the 31 a's, and that space is then trimmed.
        Assert.Equal(new string('a', 31), HubRules.NormalizeName(" " + new string('a', 31) + " " + new string('b', 10)));
    }

    [Fact]
    public void Tagged_or_blank_is_no_hub()
    {
        Assert.Equal(HubRefusal.TaggedPortal, HubRules.PlanSet(Slots(), new HubSlot("t", "Hub"), 5, targetTagged: true).Refusal);
        Assert.Equal(HubRefusal.EmptyName, HubRules.PlanSet(Slots(), new HubSlot("t", " \n "), 5, false).Refusal);
    }

    [Fact]
    public void Hub_name_taken_any_case()
        => Assert.Equal(HubRefusal.NameTaken, HubRules.PlanSet(Slots("Home"), new HubSlot("t", "HOME"), 5, false).Refusal);

    [Fact]
    public void Renaming_a_hub()
    {
        // Renaming slot k1 to b2 under a limit of 2 is allowed, because the slot already counts
        // toward the limit.
        HubPlan plan = HubRules.PlanSet(Slots("A", "B"), new HubSlot("k1", "b2"), 2, false);
        Assert.Equal(HubRefusal.None, plan.Refusal);
        Assert.Empty(plan.Clear);
    }

    [Fact]
    public void One_hub_allowed_clears_the_others()
        => Assert.Equal(new[] { "k0", "k1" }, HubRules.PlanSet(Slots("A", "B"), new HubSlot("t", "C"), 0, false).Clear);

    [Fact]
    public void Hubs_fit_until_the_limit()
    {
        HubPlan fits = HubRules.PlanSet(Slots("A", "B"), new HubSlot("t", "C"), 3, false);
        Assert.Equal(HubRefusal.None, fits.Refusal);
        Assert.Empty(fits.Clear);
        // With three hubs already at a limit of 3, a fourth is refused.
        Assert.Equal(HubRefusal.LimitReached, HubRules.PlanSet(Slots("A", "B", "C"), new HubSlot("t", "D"), 3, false).Refusal);
    }

    [Fact]
    public void Only_a_hub_is_stored_as_home()
    {
        var hub = Portal(hub: "H", x: 2.5f, z: -3.6f);
        // The key is whole-number x/y/z, so 2.5 and −3.6 come out as 2 and −4. Parse trims the
        // text and needs all three parts.
        Assert.Equal("2/0/-4", HomeHub.Format(hub));
        Assert.Throws<ArgumentException>(() => HomeHub.Format(Portal("T")));
        Assert.Equal("2/0/-4", HomeHub.Parse(" 2/0/-4 "));
        Assert.Null(HomeHub.Parse("2/0"));
        Assert.Equal("Threshold.homeHub.-42", HomeHub.DataKey(-42));
    }

    [Fact]
    public void Home_hub_resolves_to_a_usable_hub()
    {
        var home = Portal(hub: "Home", x: 10);
        var here = Portal("Here");
        var world = new[] { here, home };
        // A stored home that is the current portal, or that the viewer may not target, resolves as
        // Unusable. No stored key resolves as None.
        Assert.Equal((home, HomeHubSource.Home), Pick(HomeHub.Resolve("10/0/0", here, world, Player, true)));
        Assert.Equal((null, HomeHubSource.None), Pick(HomeHub.Resolve(null, here, world, Player, true)));
        Assert.Equal((null, HomeHubSource.Unusable), Pick(HomeHub.Resolve("10/0/0", home, world, Player, true)));
        var locked = Portal(hub: "Locked", x: 20, mode: AccessMode.Private, owner: 6);
        Assert.Equal((null, HomeHubSource.Unusable), Pick(HomeHub.Resolve("20/0/0", here, new[] { here, locked }, Player, true)));
    }

    private static (PortalEntry, HomeHubSource) Pick(HomeHubPick pick) => (pick.Hub, pick.Source);
}
