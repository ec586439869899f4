/*
 * Each test builds its world through scripted lines and makes edits as a chosen player, switched
 * with "as id name". It reads the result from the portal list, the hover text or the centre
 * message. A list line shows tag, access mode, owner and hub, so most checks are exact matches on
 * one line.
 */
namespace ThresholdTests.Host;

// Portal edits as the players make them: placement, the mode cycle key, hubs, tags, hover text and lost
// replies, each decided on the host. 7001 is the host's own player (always admin), 7002 another player
// on a client connected to the host.
public class EditTests : HostTest
{
    /// <summary>
    /// Holding E with a modifier turns the next use into a cycle or a rename, and a bare hold
    /// releases every key.
    /// </summary>
    private const string Cycle = "hold E LeftAlt";
    private const string Rename = "hold E LeftShift";
    private const string Release = "hold";

    // Two portals (one tagged home) and a fresh portal list.
    private string World(params string[] settings)
    {
        Start();
        // Settings are applied before building so the placed portals take them, and the trailing
        // wait refreshes the portal list.
        return Run(settings.Select(s => "set " + s).Concat(new[] { "build portal_wood 0 10 home", "build portal_wood 50 10", "wait 1" }).ToArray());
    }

    /// <summary>
    /// Releases the keys after the single use, so the test's later uses are plain.
    /// </summary>
    private string CycleMode(string portal) => Run(Cycle, "use " + portal, Release);

    // Makes the portal a hub through the picker's source hub action, then closes the picker.
    private string MakeHub(string portal, string name) =>
        Run("walk " + portal, "click Make this portal a hub", "type " + name, "click OK", "show", "click CloseX");

    // The centre message the lines bring up; the one before has faded.
    private string MessageAfter(params string[] lines)
    {
        // Blanking the centre message first stops an older message from being read as this one.
        // Substring(9) drops the "message: " prefix, and no message gives an empty string.
        MessageHud.instance.m_centerMessage = "";
        Run(lines);
        return Run("show").Split('\n').FirstOrDefault(l => l.StartsWith("message: "))?.Substring(9) ?? "";
    }

    [Fact]
    public void APlacedPortalTakesTheDefaultModeAndItsOwnerUnlessPublic()
    {
        World();
        // The trailing newline shows that a public portal lists no owner.
        Assert.Contains("#1 'home' Public\n", Run("list"));

        Run("set Default Access Mode = Private", "build portal_wood 100 10");

        Assert.Contains("#3 '' Private of 7001", Run("list"));
    }

    [Fact]
    public void TheModeCycleKeyCyclesThroughTheHostAndTheListFollows()
    {
        World();

        // A public portal cycles to private and then, for the host's admin player, to admin mode.
        // In both modes another player who is not an admin no longer sees it in the list.
        CycleMode("#1");
        Assert.Contains("Access: Private", Run("hover #1"));
        Assert.Contains("#1 'home' Private of 7001", Run("list"));
        Assert.DoesNotContain("'home'", Run("as 7002 Bob", "list"));

        Run("as 7001 Wanderer");
        CycleMode("#1");
        Assert.Contains("#1 'home' Admin of 7001", Run("list"));
        Assert.DoesNotContain("'home'", Run("as 7002 Bob", "list"));
        Assert.Contains("#1 'home' Admin of 7001", Run("admin on", "list"));
    }

    [Fact]
    public void AnotherPlayersPortalRefusesTheCycle()
    {
        World();
        CycleMode("#1");

        Run("as 7002 Bob");
        // The refusal leaves both the mode and the owner as they were.
        Assert.Equal("This portal is not yours.", MessageAfter(Cycle, "use #1", Release));
        Assert.Contains("#1 'home' Private of 7001", Run("admin on", "list"));
    }

    [Fact]
    public void AWardRefusesTheCycleToOthers()
    {
        Start();
        // Bob's ward near the far portal refuses even the host's admin player, with the game's
        // no-access text, and the mode stays public.
        Run("build portal_wood -3000 10 far", "as 7002 Bob", "build guard_stone -3000 12", "as 7001 Wanderer");

        Assert.Equal("$piece_noaccess", MessageAfter(Cycle, "use #1", Release));
        Assert.Contains("#1 'far' Public", Run("list"));
    }

    [Fact]
    public void WithAccessModesOffTheCycleIsRefused()
    {
        World("Access Modes Enabled = false");

        Assert.Equal("Access modes are off on this world.", MessageAfter(Cycle, "use #1", Release));
        Assert.Contains("#1 'home' Public\n", Run("list"));
    }

    [Fact]
    public void OnlyAnAdminsCycleReachesAdmin()
    {
        World();
        // Cycling by Bob makes him the owner. The key stays held, so each further use cycles
        // again. A player who is not an admin goes from private straight back to public, while
        // with admin on two more uses reach admin.
        Run("as 7002 Bob", Cycle, "use #1");
        Assert.Contains("#1 'home' Private of 7002", Run("list"));

        Assert.Contains("#1 'home' Public of 7002", Run("use #1", "list"));

        Assert.Contains("#1 'home' Admin of 7002", Run("admin on", "use #1", "use #1", Release, "list"));
    }

    [Fact]
    public void TheTagEditKeyOnAHubAsksForItsNameAndSetsIt()
    {
        World();
        MakeHub("#2", "Central");

        // Renaming a hub opens a dialog titled Hub name, and the typed name replaces the old one.
        string dialog = Run(Rename, "use #2", Release, "show");
        Assert.Contains("Hub name", dialog);
        Run("type Middle", "click OK");

        Assert.Contains("#2 '' Public, hub Middle", Run("list"));
    }

    [Fact]
    public void WithOneHubAllowedTheNewHubReplacesTheOld()
    {
        World();
        // With the default of one hub, making a second hub takes the hub off the first instead of
        // refusing.
        Run("build portal_wood 100 10");
        MakeHub("#2", "Central");

        MakeHub("#3", "East");

        string list = Run("list");
        Assert.Contains("#2 '' Public\n", list);
        Assert.Contains("#3 '' Public, hub East", list);
    }

    [Fact]
    public void AboveOneHubTheLimitRefusalShowsItsNumber()
    {
        World("Max Hubs = 2");
        Run("build portal_wood 100 10", "build portal_wood 150 10");
        MakeHub("#2", "West");
        MakeHub("#3", "East");

        // Above one hub, the limit refuses with the allowed count in the message, and the new hub
        // is not made.
        Assert.Contains("message: Hub limit reached: this world allows 2.", MakeHub("#4", "North"));
        Assert.DoesNotContain("North", Run("list"));
    }

    [Fact]
    public void HubEditingCreatorOrAdminRefusesOtherPlayers()
    {
        World("Hub Editing = CreatorOrAdmin");
        MakeHub("#2", "Central");
        Run("as 7002 Bob");

        // Bob did not build the hub, so his rename is refused and Central stays.
        Assert.Equal("Only the portal's builder or an admin may change its hub.",
            MessageAfter(Rename, "use #2", Release, "type Bobs", "click OK"));
        Assert.Contains("hub Central", Run("admin on", "list"));
    }

    [Fact]
    public void HubEditingAdminOnlyRefusesAPlayerWhoIsNoAdmin()
    {
        World("Hub Editing = AdminOnly");
        Run("as 7002 Bob");

        Assert.Contains("message: Only admins may change hubs.", MakeHub("#2", "Bobs"));
        // The same player succeeds once admin is on. The outputs are joined so one check covers
        // the whole run.
        Assert.Contains("hub Bobs", Run("admin on") + MakeHub("#2", "Bobs") + Run("list"));
    }

    [Fact]
    public void ATagOnAPrivatePortalIsDecidedAndWrittenByTheHost()
    {
        World("Default Access Mode = Private");

        // The owner's own tag change on a private portal goes through.
        Run("tag #1 castle");

        Assert.Contains("#1 'castle' Private of 7001", Run("list"));
    }

    [Fact]
    public void ATagRefusedByTheHostLeavesTheTag()
    {
        World("Default Access Mode = Private");

        Run("as 7002 Bob");
        // Bob is neither owner nor admin, so the tag stays home.
        Assert.Equal("Only the portal's owner or an admin may change its tag.", MessageAfter("tag #1 fort"));
        Assert.Contains("#1 'home' Private of 7001", Run("admin on", "list"));
    }

    [Fact]
    public void TheHoverTextShowsHubTravelModeAndRenameLines()
    {
        World();
        MakeHub("#2", "Central");

        string hover = Run("hover #2");

        // The hub line comes first, then the travel hint for the current mode, then the two key
        // lines with their combos in yellow bold. Switching to TargetTeleport changes only the
        // hint.
        Assert.Contains("Hub: Central\nWalk in to choose a destination on the map\n[<color=yellow><b>E + LeftAlt</b></color>] Access: Public\n"
            + "[<color=yellow><b>E + LeftShift</b></color>] Rename hub", hover);
        Assert.Contains("Walk in to choose a named destination", Run("mode TargetTeleport", "hover #2"));
    }

    [Fact]
    public void AReplyThatNeverComesShowsTheNoReplyMessageOnce()
    {
        World();
        // With replies off, the cycle request gets no answer. Nothing shows by 5 s, the no-reply
        // message shows by 11 s, and it does not repeat in the next 20 s.
        Run("replies off", Cycle, "use #1", Release);

        Assert.Equal("", MessageAfter("wait 5"));
        Assert.Equal("The server did not answer. Try again.", MessageAfter("wait 6"));
        Assert.Equal("", MessageAfter("wait 20"));
    }
}
