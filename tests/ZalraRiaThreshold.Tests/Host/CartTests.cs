/*
 * Drives a hosted game through scripted lines and reads positions, messages and timings from the
 * printed text. Run takes lines and returns what they print. Trip builds the two portals, applies
 * a test's own lines, walks into home, picks far and returns the state after arrival. Tests that
 * must act mid-trip spell the lines out instead. Positions are compared as exact text, so the
 * arrival offsets are fixed here.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace ThresholdTests.Host;

// What comes along on a trip (carts, tames), how the jump runs, and the cover after arriving.
public class CartTests : HostTest
{
    // A wood portal at home and a stone one 300 m away, the player about to walk into home.
    private const string Home = "build portal_wood 0 10 home";
    private const string Far = "build portal_stone 300 10 far";

    // Walks from home to far with the given lines done first; what is shown on arrival.
    private string Trip(params string[] before)
    {
        Start();
        // The extra lines run after the portals are built but before the walk, so settings, carts
        // and tames are in place when the trip starts.
        Run(new[] { Home, Far }.Concat(before).Concat(new[] { "wait 1", "walk home", "click far", "arrive" }).ToArray());
        return Run("show");
    }

    /// <summary>
    /// Culture-invariant parsing keeps '.' as the decimal point on any locale. Output without the
    /// landed line gives an empty match, and the parse then throws.
    /// </summary>
    private static float Landed(string output) =>
        float.Parse(Regex.Match(output, @"landed ([0-9.]+) s later").Groups[1].Value, CultureInfo.InvariantCulture);

    [Fact]
    public void AnEmptyPulledCartArrivesInFrontOfThePlayer()
    {
        string shown = Trip("cart");

        // The player lands one up and one forward of the far portal at 300 10. The cart lands five
        // further on, lifted 0.3.
        Assert.Contains("player at 300 1 11", shown);
        Assert.Contains("cart at 300 0.3 16, load: empty", shown);
    }

    [Fact]
    public void ACartOnItsWayCannotBeOpenedOrTaken()
    {
        Start();
        // The lines stop after the click, so open and pull run while the cart is still travelling.
        Run(Home, Far, "wait 1", "cart", "load Wood 10", "walk home", "click far");

        Assert.Contains("the cart stays shut", Run("open"));
        Assert.Contains("not pulling the cart", Run("pull"));
        Run("arrive");
        Assert.Contains("the cart is open", Run("open"));
    }

    [Fact]
    public void OreInACartIsRefusedFromAWoodPortalAndPassesFromAStoneOne()
    {
        Start();
        // A stone quarry at 20 and a wood camp at 320 give a second route. The first trip starts
        // from the wood home.
        Run(Home, Far, "build portal_stone 20 10 quarry", "build portal_wood 320 10 camp", "wait 1",
            "cart", "load CopperOre 10", "walk home", "click far");

        string refused = Run("show");
        Assert.Contains("message: Your cart carries items that cannot pass through this portal.", refused);
        // After the refusal nothing has moved: the player is still at home and the cart is still
        // pulled behind.
        Assert.Contains("player at 0 0 10", refused);
        Assert.Contains("cart at 0 0 -2, pulled, load: $item_copperore 10", refused);

        // After closing the refusal, leaving from the stone quarry lets the ore through to the
        // wood camp.
        Run("click CloseX", "walk quarry", "click camp", "arrive");
        Assert.Contains("cart at 320 0.3 16, load: $item_copperore 10", Run("show"));
    }

    [Theory]
    [InlineData("open", "message: The cart is in use, so it stays behind.")]
    [InlineData("set Bring Carts = false", null)]
    public void ACartInUseOrWithBringCartsOffStaysBehind(string line, string message)
    {
        // In both cases the player still travels and the cart is left pulled at home. Only the
        // in-use case shows a message.
        string shown = Trip("cart", line);

        Assert.Contains("player at 300 1 11", shown);
        Assert.Contains("cart at 0 0 -2, pulled", shown);
        if (message != null)
            Assert.Contains(message, shown);
        else
            Assert.DoesNotContain("message:", shown);
    }

    [Fact]
    public void FollowingTamesWithinTheRadiusComeNearestFirstUpToMaxTames()
    {
        // From the home portal at 0 10, the wolf is 3 away, the boar 4, the lox about 6.3 and the
        // hen 30. With a limit of two, only the wolf and boar come.
        string shown = Trip("set Bring Tames = true", "set Max Tames = 2",
            "tame Wolf 3 10", "tame Boar 0 14", "tame Lox 6 12", "tame Hen 30 10");

        // The x position after arrival varies by a few units, so only its leading digits are
        // matched.
        Assert.Matches(@"Wolf at 29\d\.\d 0 11\.6, tame", shown);
        Assert.Matches(@"Boar at 30\d\.\d 0 11\.6, tame", shown);
        Assert.Contains("Lox at 6 0 12, tame", shown);
        Assert.Contains("Hen at 30 0 10, tame", shown);
    }

    [Fact]
    public void WithBringTamesOffTamesStay()
    {
        // There is no Bring Tames line, so the default leaves the wolf behind.
        Assert.Contains("Wolf at 3 0 10, tame", Trip("tame Wolf 3 10"));
    }

    [Fact]
    public void TheGamesOwnJumpIsQuickerForANearPortalThanForAFarOne()
    {
        Start();
        // In the game's own mode portals pair by tag: a joins 0 and 4000, and b joins 4010 and
        // 4050. So #1 jumps about 4000 m, and #3 and #4 about 40 m.
        Run("mode Default", "build portal_wood 0 10 a", "build portal_wood 4000 10 a", "build portal_wood 4010 10 b",
            "build portal_wood 4050 10 b", "wait 1");

        float far = Landed(Run("walk #1", "arrive"));
        float near = Landed(Run("wait 3", "walk #3", "arrive"));
        float slow = Landed(Run("set Quick Portals = false", "wait 3", "walk #4", "arrive"));

        // A 40 m jump lands within 0.4 to 0.7 s. A 4000 m jump lands at least 2 s later but under
        // 4 s. With Quick Portals off, a jump takes about 8 s.
        Assert.InRange(near, 0.4f, 0.7f);
        Assert.InRange(far, near + 2f, 4f);
        Assert.InRange(slow, 7.9f, 8.1f);
    }

    [Fact]
    public void AJumpIntoALoadedAreaKeepsTheScreenClearAndQuickAreaLoadingReadiesTheLand()
    {
        Start();
        // The pairs are a (0, 500), b (505, 1000) and c (1005, 1040), and Quick Portal Seconds 0
        // is set before any jump.
        Run("mode Default", "build portal_wood 0 10 a", "build portal_wood 500 10 a", "build portal_wood 505 10 b",
            "build portal_wood 1000 10 b", "build portal_wood 1005 10 c", "build portal_wood 1040 10 c",
            "set Quick Portal Seconds = 0", "wait 1");

        // A long jump blacks the screen. Quick Area Loading decides whether the land is loaded by
        // the time it clears.
        Assert.Contains("the screen went black; the land around was loaded", Run("walk #1", "arrive"));
        Assert.Contains("the screen went black; the land around was still loading",
            Run("set Quick Area Loading = false", "wait 3", "walk #3", "arrive"));
        // The 35 m jump on c lands in land that is already loaded and keeps the screen clear,
        // unless Screen Only When Loading is off.
        Assert.Contains("the screen stayed clear", Run("wait 3", "walk #5", "arrive"));
        Assert.DoesNotContain("the screen stayed clear", Run("set Screen Only When Loading = false", "wait 3", "walk #6", "arrive"));
    }

    [Fact]
    public void RightAfterATripThePlayerTakesNoDamageAndIsNoTargetButLaterIs()
    {
        // Just after arrival the nearby troll does not target the player, and a hit of 10 does no
        // damage. After 3 s both apply.
        Assert.DoesNotContain("targets the player", Trip("enemy Troll 305 15"));
        Assert.Contains("took 0)", Run("hit 10"));
        Run("wait 3");
        Assert.Contains("targets the player", Run("show"));
        Assert.Contains("player health 90 (took 10)", Run("hit 10"));
    }

    [Fact]
    public void ArrivalProtectionOfZeroSecondsIsOff()
    {
        // A protection time of 0 lets the first hit count at once.
        Trip("set Arrival Protection Seconds = 0");

        Assert.Contains("player health 90 (took 10)", Run("hit 10"));
    }
}
