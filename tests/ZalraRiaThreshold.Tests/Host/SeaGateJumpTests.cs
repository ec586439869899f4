/*
 * Drives a scripted host through a ship's stop at a sea gate and the jump that follows, checking
 * the text each Run returns. Every test builds the same two public gates through Stopped and sails
 * the ship into Home. Commands passed to Stopped run after the gates exist but before the ship
 * arrives, so an extra gate or a changed setting is already in place at the stop. Later Run calls
 * continue the same session, so the order of click, wait and show steps decides what each
 * assertion sees.
 */
namespace ThresholdTests.Host;

// Sea gates, part 2: a ship stops at a gate, the helmsman picks, and ship and crew jump.
public class SeaGateJumpTests : HostTest
{
    // Home (#1, #2) at 6 0 and Far (#3, #4) at 206 0, both Public; the ship (#5) sails from 6 -10.
    private static readonly string[] Gates =
    {
        "set Sea Gates.Enabled = true", "pillar 0 0 1.5", "pillar 12 0 1.5", "use #1", "answer Home",
        "pillar 200 0 1.5", "pillar 212 0 1.5", "use #3", "answer Far",
    };

    // The ship stopped in Home with the player at its helm (or aboard as crew).
    private string Stopped(bool helm = true, params string[] before)
    {
        // Start must come first so that the following Run calls have a host.
        Start();
        Run(Gates);
        // Objects built here take the numbers after #4, so the ship is #5 only when before builds
        // nothing.
        Run(before);
        // The ship sails from 6 -10 towards 6 10 and so crosses Home's centre at 6 0, where it is
        // stopped; show reports the state after the stop.
        return Run("ship 6 -10", helm ? "helm" : "aboard", "sail 6 10", "show");
    }

    /// <summary>
    /// Strips carriage returns so that expected multi-line text written with \n matches whatever
    /// line endings the host prints.
    /// </summary>
    private static string Lines(string said) => said.Replace("\r", "");

    [Fact]
    public void AShipSailingThroughAGateStopsThereAndIsHeldUnhurt()
    {
        // A second sail order leaves the ship at 6 0, and ram 10 leaves its health at 100, so the
        // hold keeps it both in place and unhurt.
        string said = Stopped();

        Assert.Contains("ship at 6 0", said);
        Assert.Contains("ship at 6 0", Run("sail 6 10"));
        Assert.Contains("ship health 100", Run("ram 10"));
    }

    [Fact]
    public void TheHelmsmansPickerListsTheOtherGatesNearestFirst()
    {
        // The extra pillars become #5 and #6 with their centre at 6 100, and use #5 names that
        // gate Near; the ship is then #7.
        string said = Stopped(true, "pillar 0 100 1.5", "pillar 12 100 1.5", "use #5", "answer Near");

        // Rows run title, Close, the other gates by distance from Home (Near 100 m, then Far 200
        // m), and Sail on last; Home itself is not offered.
        Assert.Contains("window com.cyribex.threshold.seagates:\n  Sea Gates\n  [Close]\n  [Near  100 m]\n  [Far  200 m]\n  [Sail on]", Lines(said));
    }

    [Fact]
    public void TheCrewIsToldToWaitForTheHelmsman()
    {
        // The player boards as crew rather than taking the helm, so no picker window opens and a
        // top-left message is shown instead.
        string said = Stopped(helm: false);

        Assert.DoesNotContain("window com.cyribex.threshold.seagates", said);
        Assert.Contains("The helmsman is choosing where the ship goes.", MessageHud.instance.m_topLeftMessages);
    }

    [Fact]
    public void TheHelmsmansPickTakesShipAndCrewToTheDestinationGate()
    {
        Stopped();

        // Waiting 10 lets the jump finish, and helm retakes the helm so that the ship's new place
        // and heading are reported.
        string said = Run("click Far", "wait 10", "show", "helm");

        Assert.DoesNotContain("window com.cyribex.threshold.seagates", said);
        Assert.Contains("player at 206 0 0", said);
        Assert.Contains("at the helm of the ship at 206 0, facing 0", said);
    }

    [Fact]
    public void ShipAndCrewTakeNoDamageForProtectionSeconds()
    {
        Stopped();
        // Click Far and wait 10 complete the jump, so the hits below land just after arrival.
        Run("click Far", "wait 10");

        // Right after arrival a hit on the player and a ram on the ship take nothing; after six
        // more seconds the same blows cost 10 each.
        string shielded = Run("hit 10", "ram 10");
        string after = Run("wait 6", "hit 10", "ram 10");

        Assert.Contains("(took 0)", shielded);
        Assert.Contains("ship health 100", shielded);
        Assert.Contains("(took 10)", after);
        Assert.Contains("ship health 90", after);
    }

    [Fact]
    public void SailingOnReleasesTheShipWhereItWas()
    {
        Stopped();

        // Sail on closes the picker and the ship finishes its course to 6 10.
        string said = Run("click Sail on", "sail 6 10", "show");

        Assert.Contains("ship at 6 10", said);
        Assert.DoesNotContain("window com.cyribex.threshold.seagates", said);
    }

    /// <summary>
    /// Each row gives the expected refusal, commands run before the ship arrives, and commands run
    /// once it has stopped. One use #3 alt makes Far private and two make it admin-only, as the
    /// messages show; as 7002 Other makes someone other than the owner the helmsman.
    /// </summary>
    [Theory]
    [InlineData("This sea gate is private.", new[] { "use #3 alt", "as 7002 Other" }, new string[0])]
    [InlineData("Only admins may use this sea gate.", new[] { "use #3 alt", "use #3 alt", "as 7002 Other" }, new string[0])]
    [InlineData("The ship carries items that cannot pass through a sea gate.", new string[0], new[] { "give CopperOre 1" })]
    [InlineData("$msg_blocked", new string[0], new[] { "worldkey NoPortals" })]
    public void APickTheGateOrTheWorldForbidsIsRefused(string reason, string[] before, string[] stopped)
    {
        Stopped(true, before);
        Run(stopped);

        // pick Far names the destination without clicking a window row, so the refusal comes from
        // the pick itself.
        string said = Run("pick Far", "show");

        Assert.Contains("message: " + reason, said);
        // The window stays open after a refused pick, and after 10 seconds the player is still at
        // Home.
        Assert.Contains("window com.cyribex.threshold.seagates", said);
        Assert.Contains("player at 6 0 0", Run("wait 10", "show"));
    }

    [Fact]
    public void APickFromCrewNotAtTheHelmIsRefused()
    {
        Stopped(helm: false);

        // The pick is sent by a crew member, so it is refused because nobody holds the helm.
        Assert.Contains("message: Nobody is at the helm.", Run("pick Far", "show"));
    }

    [Fact]
    public void APickOfAGateGoneSinceTheListIsRefused()
    {
        Stopped();

        // Destroying #3 removes one of Far's pillars after the window has listed Far, so the click
        // names a gate that no longer stands.
        string said = Run("destroy #3", "click Far", "show");

        Assert.Contains("message: That sea gate is gone.", said);
    }

    [Fact]
    public void AShipNoCrewMemberReachesInCrewWaitSecondsGoesWithoutThem()
    {
        // Crew Wait Seconds is set to 1.5 before the ship arrives.
        Stopped(true, "set Sea Gates.Crew Wait Seconds = 1.5");

        // After the jump the ship can be sailed on to 190 6, and a ram six seconds later costs 10,
        // so it is moving and no longer shielded.
        string said = Run("click Far", "wait 10", "sail 190 6", "wait 6", "ram 10");

        Assert.Contains("ship at 190 6", said);
        Assert.Contains("ship health 90", said);
    }

    [Fact]
    public void CrewWhoseShipIsGoneMidJumpIsSetAshore()
    {
        Stopped();

        // The ship (#5) is destroyed one second into the jump. The crew ends at 200 0, which is
        // pillar #3's spot rather than the gate centre at 206 0.
        string said = Run("click Far", "wait 1", "destroy #5", "wait 10", "show");

        Assert.Contains("message: The ship did not come through: you are set ashore at the gate.", said);
        Assert.Contains("player at 200 0 0", said);
    }

    [Fact]
    public void APlayerHeldMidJumpLogsOutBesideTheDestinationGate()
    {
        Stopped();

        // Logging out one second into the jump reports a logout point at pillar #3's spot beside
        // Far.
        Assert.Contains("logout point 200 0", Run("click Far", "wait 1", "logout"));
    }
}
