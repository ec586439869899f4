/*
 * Plays portal travel through the host. Walking into a portal opens a picker on the large map; the
 * rows are grouped and ordered by settings and narrowed by filters and search. Clicking a row or
 * an action travels, refuses with a centre message, or edits favourites, hubs and home. Built
 * starts the host and builds World, so home, far and stone are #1 to #3 and later builds continue
 * the numbering. Picker cuts the show output to the picker's own lines, InOrder checks the order
 * of rows, and Refused checks a blocked pick.
 */
using ZalraRia.Threshold.Host;
using ZalraRia.Threshold.Runtime.Portals;
using ZalraRia.Threshold.Runtime.SeaGates;

namespace ThresholdTests.Host;

// Portal travel as the player does it: walk in, pick on the map, travel.
public class TravelTests : HostTest
{
    // The walk-in portal at the origin, one far to the east and one of stone.
    private static readonly string[] World = { "build portal_wood 0 0 home", "build portal_wood 100 0 far", "build portal_stone 30 40 stone" };

    /// <summary>
    /// Returns the output of setup so that a caller can inspect build messages.
    /// </summary>
    private string Built(params string[] more)
    {
        Start();
        return Run(World) + Run(more);
    }

    // The picker's lines as shown, one a line, without the player's place and the map below them.
    private string Picker() => string.Join("\n", Run("show").Split('\n')
        .SkipWhile(l => !l.StartsWith("on the large map")).TakeWhile(l => !l.StartsWith("map ")));

    // An untagged portal at the west, named as hub Central from its own picker.
    private static readonly string[] Hub =
        { "build portal_wood -60 0", "walk #4", "click Make this portal a hub", "type Central", "click OK", "click CloseX" };

    /// <summary>
    /// Only the first occurrence of each part is used. It must lie after the previous part's
    /// position; at starts at -1, so the first part may sit at index 0. A missing part gives -1 and
    /// fails.
    /// </summary>
    private static void InOrder(string text, params string[] parts)
    {
        int at = -1;
        foreach (string part in parts)
        {
            int next = text.IndexOf(part, StringComparison.Ordinal);
            Assert.True(next > at, "expected \"" + part + "\" after the earlier parts in:\n" + text);
            at = next;
        }
    }

    [Fact]
    public void WalkingInListsTheOtherPortalsUnderTheirHeadingsWithDistance()
    {
        // Hub adds the untagged portal #4 at -60 0 and names it Central; north at 0 80 follows as
        // #5.
        Built(Hub);
        // Favorite is clicked on far's row while the picker from home is open.
        Run("build portal_wood 0 80 north", "walk home", "point far", "click Favorite");

        string picker = Picker();

        // Groups run Favorites, Hubs, Stone Portals, then Public; the favourite keeps its group as
        // a Public: prefix. Distances are measured from home at the origin, so Central is 60 m and
        // stone at 30 40 is 50 m.
        InOrder(picker, "[Favorites]", "[Public: far  100 m]", "[Hubs]", "[Central  60 m]", "[Stone Portals]", "[stone  50 m]",
            "[Public]", "[north  80 m]");
        // The portal the player walked into is left out of its own list.
        Assert.DoesNotContain("home ", picker);
        Assert.Equal(Minimap.MapMode.Large, Minimap.instance.m_mode);
    }

    [Fact]
    public void TheSearchNarrowsTheListToRowsHoldingEveryWord()
    {
        // The search words come in the other order from the tag, and a row must hold every word,
        // so far north is kept while far alone is dropped.
        Built("build portal_wood 0 60 far north", "walk home", "type north far");

        string picker = Picker();

        Assert.Contains("[far north  60 m]", picker);
        Assert.DoesNotContain("[far  100 m]", picker);
        Assert.DoesNotContain("stone", picker);
    }

    [Fact]
    public void TheSortSettingOrdersRowsByNameOrByDistance()
    {
        // With stone portals no longer grouped apart, all rows sort together: by Name far, stone,
        // zeta; by Distance 20, 50, 100 m.
        Built("build portal_wood 20 0 zeta", "set Highlight Stone Portals = false", "set Sort = Name", "walk home");
        InOrder(Picker(), "[far  100 m]", "[stone  50 m]", "[zeta  20 m]");

        Run("click CloseX", "set Sort = Distance", "walk home");

        InOrder(Picker(), "[zeta  20 m]", "[stone  50 m]", "[far  100 m]");
    }

    [Fact]
    public void UntaggedUnexploredAndUnlistedPrefabPortalsCanBeFilteredOut()
    {
        // An untagged portal is added 20 m south, and a tagged one 3000 m east.
        Built("build portal_wood 0 -20", "build portal_wood 3000 0 distant", "walk home");
        string all = Picker();
        Assert.Contains("[Untagged portal  20 m]", all);
        Assert.Contains("[distant  3000 m]", all);

        // Three filters switch on at once: untagged rows, portals not explored and any prefab
        // other than portal_wood are dropped, which leaves far.
        Run("click CloseX", "set List Untagged Portals = false", "set Only Explored Portals = true",
            "set Portal Prefabs = portal_wood", "walk home");
        string filtered = Picker();

        Assert.DoesNotContain("Untagged", filtered);
        Assert.DoesNotContain("distant", filtered);
        Assert.DoesNotContain("stone", filtered);
        Assert.Contains("[far  100 m]", filtered);
    }

    [Fact]
    public void AModdedPortalPrefabIsListedAsAPortal()
    {
        // portal_moss is registered as an extra portal prefab, so a built moss portal is listed
        // and recorded with its tag.
        Start(new HostOptions { PortalPrefabs = { "portal_moss" } });
        Run(World);
        Run("build portal_moss 0 -50 moss", "walk home");

        Assert.Contains("[moss  50 m]", Picker());
        Assert.Contains(ThresholdPortals.Current, p => p.Prefab == "portal_moss" && p.Tag == "moss");
    }

    [Fact]
    public void ClickingARowCarriesThePlayerToItsExitAndClosesThePicker()
    {
        Built("walk home", "click far");

        string shown = Run("wait 10", "show");

        // Exits land one metre up and one metre along z from the portal's spot: far at 100 0 gives
        // 100 1 1, as the other trips show too.
        Assert.Contains("player at 100 1 1", shown);
        Assert.DoesNotContain("on the large map", shown);
        // Travel also closes the picker and returns the map to Small mode.
        Assert.Equal(Minimap.MapMode.Small, Minimap.instance.m_mode);
    }

    // A refused pick: the centre message shows, the picker stays open and the player stays.
    private void Refused(string message)
    {
        // Waiting 10 gives a trip time to finish, so a player still at the origin with the picker
        // open shows that no trip began.
        string shown = Run("click far", "wait 10", "show");
        Assert.Contains("message: " + message, shown);
        Assert.Contains("on the large map", shown);
        Assert.Contains("player at 0 0 0", shown);
    }

    [Fact]
    public void TheNoPortalsWorldKeyRefusesTheTrip()
    {
        Built("worldkey NoPortals", "walk home");

        // The refusal shows the game's message token unchanged.
        Refused("$msg_blocked");
    }

    [Fact]
    public void ABossFightRefusesPortalsAndSeaGatesUnderTheSameWorldKeys()
    {
        // A boss fight under NoBossPortals refuses the trip, and GateAccess.Blocked, which sea
        // gates use too, reports the same reason.
        Built("worldkey NoBossPortals", "worldkey activeBosses 1", "walk home");

        Refused("$msg_blockedbyboss");
        Assert.True(GateAccess.Blocked(out string reason));
        Assert.Equal("$msg_blockedbyboss", reason);

        // Once activeBosses is off, the block lifts and the same click travels.
        Run("worldkey activeBosses off", "click far", "wait 10");
        Assert.False(GateAccess.Blocked(out _));
        Assert.Contains("player at 100 1 1", Run("show"));
    }

    [Fact]
    public void OreLeavesOnlyThroughAStonePortalUnderOreTransport()
    {
        // Ore is refused through the wood portal home; the same pick from the stone portal goes
        // through.
        Built("give CopperOre 2", "walk home");
        Refused("You carry items that cannot pass through this portal.");

        Run("click CloseX", "walk stone", "click far", "wait 10");

        Assert.Contains("player at 100 1 1", Run("show"));
    }

    [Fact]
    public void TeleportListedItemsLetsListedOreThroughAWoodPortal()
    {
        // With listed items allowed, ore passes through the wood portal.
        Built("give CopperOre 2", "set Teleport Listed Items = true", "walk home", "click far", "wait 10");

        Assert.Contains("player at 100 1 1", Run("show"));
    }

    [Fact]
    public void FuelIsSpentPerTripAndTooLittleRefusesIt()
    {
        // Each trip costs 2 GreydwarfEye, and 1 is not enough.
        Built("set Fuel Enabled = true", "set Fuel Amount = 2", "give GreydwarfEye 1", "walk home");
        Refused("Not enough fuel: 2 GreydwarfEye needed.");

        // Adding 2 makes 3; the trip spends 2 and leaves 1, which give GreydwarfEye 0 prints
        // without changing the inventory.
        Run("give GreydwarfEye 2", "click far", "wait 10");

        Assert.Contains("player at 100 1 1", Run("show"));
        Assert.Contains("inventory: $item_greydwarfeye 1", Run("give GreydwarfEye 0"));
    }

    [Fact]
    public void AFavouriteIsKeptInThePlayersDataAndCanBeCleared()
    {
        // The favourite persists across closing and reopening because it is stored in the player's
        // custom data under Threshold.favorites.
        Built("walk home", "point far", "click Favorite");
        Run("click CloseX", "walk home");

        Assert.Contains("[Public: far  100 m]", Picker());
        Assert.Contains("Threshold.favorites", Player.m_localPlayer.m_customData.Keys);

        // Clicking Favorite again removes it, and with no favourites left the heading disappears.
        Run("point far", "click Favorite");

        Assert.DoesNotContain("Favorites", Picker());
    }

    [Fact]
    public void AHubCanBeSetAsHomeAndClearedAgain()
    {
        Built(Hub);
        // Home marks the hub's row with (home); clearing it brings back the plain row and the Set
        // as home action.
        Run("walk home", "point Central", "click Set as home");
        Assert.Contains("[Central (home)  60 m]", Picker());

        Run("click CloseX", "walk home", "point Central", "click Clear home");

        string picker = Picker();
        Assert.Contains("[Central  60 m]", picker);
        Assert.Contains("[Set as home]", picker);
    }

    [Fact]
    public void TheSourcePortalIsNamedAsHubAndClearedFromItsPicker()
    {
        Built(Hub);
        // The hub's own picker, opened from #4, offers Clear this hub.
        Run("walk #4");
        Assert.Contains("[Clear this hub]", Picker());

        // After clearing, the portal is listed from home as an Untagged portal at 60 m.
        Run("click Clear this hub", "click CloseX", "walk home");

        string picker = Picker();
        Assert.DoesNotContain("Central", picker);
        Assert.Contains("[Untagged portal  60 m]", picker);
    }

    [Fact]
    public void ReturnToHubShowsAsItsSettingSaysAndTravelsHome()
    {
        Built(Hub);
        // Two portals sharing the tag pair become #5 and #6; home has no partner, and its picker
        // offers Return to Central under the default setting.
        Run("build portal_wood 0 30 pair", "build portal_wood 0 -30 pair", "walk home", "point Central", "click Set as home");
        Assert.Contains("[Return to Central]", Picker());

        // With UnpairedOnly, the paired #5 gets no return row; with Off, home gets none.
        Run("click CloseX", "set Return To Hub = UnpairedOnly", "walk #5");
        Assert.DoesNotContain("Return to", Picker());
        Run("click CloseX", "set Return To Hub = Off", "walk home");
        Assert.DoesNotContain("Return to", Picker());

        // With UnpairedOnly, home is unpaired, so the return row appears and carries the player to
        // -60 1 1.
        Run("click CloseX", "set Return To Hub = UnpairedOnly", "walk home", "click Return to Central", "wait 10");

        Assert.Contains("player at -60 1 1", Run("show"));
    }

    [Fact]
    public void TargetTeleportOffersTheTaggedDestinationsAndRefusesAnUntaggedPortal()
    {
        // In TargetTeleport mode the untagged #4 refuses the walk-in with a message and opens no
        // target window.
        Built("build portal_wood 0 -20", "mode TargetTeleport", "walk #4");
        string refused = Run("show");
        Assert.Contains("message: This portal has no tag. Tag it to travel from here.", refused);
        Assert.DoesNotContain("window com.cyribex.threshold.target", refused);

        Run("walk home", "click far");
        string choices = Run("show");
        // The choices list tagged destinations only, so the untagged portal 20 m away is absent.
        Assert.Contains("[stone  50 m]", choices);
        Assert.DoesNotContain("20 m", choices);

        Run("click stone");
        // The chosen row is marked with v, and Teleport then travels to stone at 30 1 41.
        Assert.Contains("[stone  50 m  v]", Run("show"));

        Run("click Teleport", "wait 10");

        Assert.Contains("player at 30 1 41", Run("show"));
    }

    // Default mode, and Threshold switched off: the game's own walk-in, paired by tag, and no picker.
    [Theory]
    [InlineData("mode Default")]
    [InlineData("set Enabled = false")]
    public void OutsideMapModesTheWalkInIsTheGamesTagPairing(string setting)
    {
        // A second portal tagged far stands at 0 -200. home has no tag partner, so walking in
        // moves nobody and no picker opens.
        Built("build portal_wood 0 -200 far", setting, "walk home");
        Assert.Contains("player at 0 0 0", Run("show"));

        // Walking into far pairs it by tag with its namesake, and the player comes out at 0 0
        // -199, one metre from the portal at 0 -200.
        Run("walk far", "wait 10");

        string shown = Run("show");
        Assert.DoesNotContain("on the large map", shown);
        Assert.Contains("player at 0 0 -199", shown);
    }
}
