/*
 * Checks the sea gate pillar in the same scripted host: whether the hammer offers it, how deep the
 * water and how far apart two pillars may be, how they pair into a gate, and how naming and access
 * show in hover text, messages and the gates list. Each test starts a fresh host and usually
 * builds the standard pair through Gate, so #1 and #2 are its pillars and the gate centre lies at
 * 6 0. SeaGateIndex is read directly once, to confirm that the name stored matches the one
 * printed.
 */
using ZalraRia.Threshold.Runtime.SeaGates;

namespace ThresholdTests.Host;

// Sea gates, part 1: the pillar, its footing, pairing, the gate's name and access, and the gate list.
public class SeaGateTests : HostTest
{
    /// <summary>
    /// Without this setting the pillar piece is not registered, as the first test shows.
    /// </summary>
    private const string On = "set Sea Gates.Enabled = true";

    // Two pillars 12 m apart in water of 1.5 m: a paired gate.
    private string Gate() => Run(On, "pillar 0 0 1.5", "pillar 12 0 1.5");

    [Fact]
    public void WithSeaGatesOffThereIsNoPillar()
    {
        Start();

        // With the setting left off, the hammer lists nothing and a pillar build fails because no
        // piece of that name exists.
        string said = Run("hammer", "pillar 0 0 1.5");

        Assert.Contains("the hammer builds nothing", said);
        Assert.Contains("no piece named sg_pillar", said);
    }

    [Fact]
    public void WithSeaGatesOnTheHammerBuildsThePillarAtItsRecipe()
    {
        Start();

        // The hammer is listed before and after the recipe is changed; the Name:count value
        // replaces the whole default cost.
        string said = Run(On, "hammer", "set Sea Gates.Pillar Recipe = Stone:3", "hammer");

        Assert.Contains("Sea Gate Pillar: Stone 10, FineWood 5, GreydwarfEye 5, SurtlingCore 1", said);
        Assert.Contains("Sea Gate Pillar: Stone 3", said);
    }

    [Fact]
    public void TwoPillarsInWaterPairIntoAGate()
    {
        Start();

        // A single pillar builds but stays unpaired, and its hover says so.
        string first = Run(On, "pillar 0 0 1.5", "show", "hover #1");
        // The second pillar, 12 m from the first, pairs the two. Hover on #2 now shows the gate
        // with a rename action and the access toggle, which starts at Public.
        string second = Run("pillar 12 0 1.5", "show", "hover #2");

        Assert.Contains("message: Not paired: build a second pillar across the water.", first);
        Assert.Contains("Sea Gate Pillar\nNot paired", first.Replace("\r", ""));
        Assert.Contains("message: Pillars paired: the sea gate is open.", second);
        Assert.Contains("Sea gate\n[<color=yellow><b>$KEY_Use</b></color>] Rename gate\nSail between the pillars to choose a destination\n"
            + "[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] Public", second.Replace("\r", ""));
    }

    /// <summary>
    /// A pillar must stand in water from 1 m to 2 m deep; a depth of 0 counts as dry land and gets
    /// its own reason.
    /// </summary>
    [Theory]
    [InlineData("0.5", "The water is too shallow: 0.5 m, at least 1 m.")]
    [InlineData("3", "The water is too deep: 3 m, at most 2 m.")]
    [InlineData("0", "A pillar must stand in water.")]
    public void APillarOutOfItsWaterIsRefusedWithTheReason(string depth, string reason)
    {
        Start();

        string said = Run(On, "pillar 0 0 " + depth, "show");

        Assert.DoesNotContain("built sg_pillar", said);
        // Each refusal adds a second line that suggests moving this pillar or its partner.
        Assert.Contains("message: " + reason + "\nMove this pillar or its partner, then try again.", said.Replace("\r", ""));
    }

    /// <summary>
    /// Partners must stand 10 m to 15 m apart, so 20 m and 5 m are both refused.
    /// </summary>
    [Theory]
    [InlineData("20", "Too far from the other pillar: 20 m, at most 15 m.")]
    [InlineData("5", "Too close to the other pillar: 5 m, at least 10 m.")]
    public void APillarOutOfReachOfItsPartnerIsRefused(string x, string reason)
    {
        Start();

        string said = Run(On, "pillar 0 0 1.5", "pillar " + x + " 0 1.5", "show");

        // The check names #2 because #1 was built.
        Assert.DoesNotContain("built sg_pillar #2", said);
        Assert.Contains("message: " + reason, said);
    }

    [Fact]
    public void APillarDestroyedUnpairsItsPartner()
    {
        Start();
        Gate();

        // Destroying #2 leaves #1 unpaired, and the gate leaves the gates list.
        string said = Run("destroy #2", "hover #1", "gates");

        Assert.Contains("Not paired", said);
        Assert.Contains("no sea gates", said);
    }

    [Fact]
    public void TheOwnerNamesTheGateAndSeesItInTheList()
    {
        Start();
        Gate();

        // use #2 opens a text box that answer fills, so either pillar renames the one gate; hover
        // on #1 and the list both show the new name.
        string said = Run("use #2", "answer North Gate", "hover #1", "gates");

        Assert.StartsWith("North Gate\n", Run("hover #2").Replace("\r", ""));
        Assert.Contains("gate North Gate at 6 0, Public", said);
        // Single also proves that the index holds exactly one gate for the pair.
        Assert.Equal("North Gate", SeaGateIndex.Gates.Single().Name);
    }

    [Fact]
    public void APrivateGateIsLeftOutOfAnotherPlayersList()
    {
        Start();
        Gate();

        // use #1 alt moves the access from Public to Private, and as 7002 Other then lists gates
        // as another player.
        string said = Run("use #1 alt", "hover #1", "as 7002 Other", "gates");

        Assert.Contains("+ $KEY_Use</b></color>] Private", said);
        Assert.Contains("no sea gates", said);
        // Switching back to 7001 Wanderer, the builder, lists the private gate again.
        Assert.Contains("gate (unnamed) at 6 0, Private", Run("as 7001 Wanderer", "gates"));
    }

    [Fact]
    public void AStrangerMayNeitherRenameNorCycleAPrivateGate()
    {
        Start();
        Gate();
        // The gate is made private by its owner, and the host then acts as 7002 Stranger.
        Run("use #1 alt", "as 7002 Stranger");

        // The stranger's cycle is refused and the hover still reads Private.
        string cycled = Run("use #1 alt", "show", "hover #1");
        string renamed = Run("use #2", "show");

        Assert.Contains("message: This sea gate is not yours.", cycled);
        Assert.Contains("] Private", cycled);
        Assert.Contains("message: This sea gate is not yours.", renamed);
        // Because the rename was refused, no text box is open for answer to fill.
        Assert.Contains("no text box is shown", Run("answer Mine"));
    }
}
