/*
 * Checks, from lists of installed guids, whether to stand down for a fixed set of known products
 * (ProductStepAside) and for one more product (TeleportEverythingStepAside), and whether the
 * extras stay active.
 */
namespace ThresholdTests.Core;

public class StepAsideTests
{
    [Fact]
    public void Steps_aside_for_known_products()
    {
        // Nulls are skipped and repeats collapse. Installed follows a fixed product order instead
        // of the input order, and two guids of one product yield a single name in SourceNames.
        var d = ProductStepAside.Decide(new[] { "com.Wayfare", null, "com.mapmaker.portalmap", "com.mapmaker.potalmap", "com.Wayfare" });
        Assert.True(d.SteppedAside);
        Assert.Equal(new[] { "com.mapmaker.potalmap", "com.mapmaker.portalmap", "com.Wayfare" }, d.Installed.Select(s => s.Guid));
        Assert.Equal("PotalMap and Wayfare", d.SourceNames);
    }

    [Fact]
    public void Guids_match_exactly()
    {
        // Matching is exact and case-sensitive with no prefix match, and a null list throws.
        Assert.False(ProductStepAside.Decide(new[] { "com.wayfare", "com.Wayfare.extra" }).SteppedAside);
        Assert.Throws<ArgumentNullException>(() => ProductStepAside.Decide(null));
    }

    /// <summary>
    /// This check ignores case and also accepts a dotted extension of the guid, but not a longer
    /// name.
    /// </summary>
    [Theory]
    [InlineData("ODINPLUS.teleporteverything", true)]
    [InlineData("odinplus.TeleportEverything.Addon", true)]
    [InlineData("odinplus.TeleportEverythingX", false)]
    public void Teleport_everything_match(string guid, bool installed)
        => Assert.Equal(installed, TeleportEverythingStepAside.Installed(new[] { null, guid }));

    [Fact]
    public void Extras_stand_down()
        => Assert.Equal((true, false, false), (TeleportEverythingStepAside.ExtrasActive(false, true), TeleportEverythingStepAside.ExtrasActive(true, true), TeleportEverythingStepAside.ExtrasActive(false, false)));
}
