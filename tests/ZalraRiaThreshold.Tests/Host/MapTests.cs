/*
 * Checks the map views in a world of three portals. It covers large-map pins with their screen
 * spot, tint and label; clicks on pins while the picker is open; the Portal Pins key; gamepad
 * control of the picker; and the plain map pane used when the game map is off. Pin spots are
 * screen pixels, with the player's spot at 960 540. While a picker is open, its source portal has
 * no pin and the other pins are its destinations.
 */
using ZalraRia.Threshold.Host;

namespace ThresholdTests.Host;

// The map as the player sees it: portal pins on the large map, clicks on them, the Portal Pins key,
// the picker on the pad, and the picker's own map pane.
public class MapTests : HostTest
{
    // A wood portal at the origin with a stone one 100 m east of it (6 px apart on the large map),
    // and a wood portal far to the south-east.
    private static readonly string[] World =
        { "build portal_wood 0 10 home", "build portal_stone 100 10 far", "build portal_wood 3000 -2000 south" };

    private string Built(params string[] more)
    {
        Start();
        // Returns the output of the world lines and the extra lines together, so a test can assert
        // on both.
        return Run(World) + Run(more);
    }

    [Fact]
    public void TheLargeMapShowsOnePinPerPortalWithLabelAndTintAndSpreadsCloseOnes()
    {
        // The south portal is made private (Alt-use cycles the access mode).
        string shown = Built("hold E LeftAlt", "use #3", "hold", "map");

        // Spreading pushes the close home and far pins apart vertically, to 529 and 553, and moves
        // far's label above. South, far from both, keeps its spot and is tinted blue as a private
        // portal.
        Assert.Contains("portal pins: 3", shown);
        Assert.Contains("pin #1 at 966 529 violet label \"home\" below", shown);
        Assert.Contains("pin #2 at 966 553 grey label \"far\" above", shown);
        Assert.Contains("pin #3 at 1312 408 blue label \"south\" below", shown);
        Assert.Contains("here at 960 540: You are here", shown);

        shown = Run("set Spread Clustered Pins = false", "show");
        // Unspread, both pins keep their true spots 12 px apart on one row, with labels below.
        Assert.Contains("pin #1 at 960 541 violet label \"home\" below", shown);
        Assert.Contains("pin #2 at 972 541 grey label \"far\" below", shown);

        // Turning labels off keeps the pin and its tint.
        shown = Run("set Show Map Labels = false", "show");
        Assert.Contains("pin #1 at 960 541 violet no label", shown);
    }

    [Fact]
    public void WithAPickerOpenThePinsAreItsDestinationsAndTakeClicks()
    {
        // With a picker open at home the home pin is gone, so far has no neighbour to spread from
        // and sits at 972 540.
        string shown = Built("walk home", "show");

        Assert.Contains("portal pins: 2", shown);
        Assert.DoesNotContain("pin #1", shown);
        Assert.Contains("pin #2 at 972 540 grey label \"far\" below (takes clicks)", shown);
        Assert.Contains("here at 960 540 with the portal mark: You are here", shown);
    }

    [Fact]
    public void NoPinsWhenShowPortalPinsIsOffOrRoutingIsInactive()
    {
        Built("set Show Portal Pins = false");
        Assert.Contains("portal pins: 0", Run("map"));

        // Pins need routing to be active. In the game's own mode none show, even with the setting
        // back on.
        Run("set Show Portal Pins = true", "mode Default");
        Assert.Contains("portal pins: 0", Run("show"));
    }

    [Fact]
    public void ASingleClickOnAPinTravelsAfterTheHoldTime()
    {
        // A single click waits out the hold time before travelling, which leaves room for a second
        // click.
        Built("walk home", "pinclick far");
        Assert.Contains("player at 0 0 10", Run("show"));

        Assert.Contains("player at 100 1 11", Run("wait 0.5", "show"));
    }

    [Fact]
    public void ADoubleClickPlacesAGamePinInsteadAndARightClickRemovesIt()
    {
        // A second click within the hold time places a game pin at south's world spot and cancels
        // the trip. The right click removes that pin, and no trip follows.
        string shown = Built("walk home", "pinclick south twice", "wait 1", "show");

        Assert.Contains("game pin \"\" at 3000 -2000", shown);
        Assert.Contains("player at 0 0 10", shown);

        Assert.Contains("game pins: 0", Run("pinclick south right"));
        Assert.Contains("player at 0 0 10", Run("wait 1", "show"));
    }

    [Fact]
    public void TheGamesOwnMapClicksAreSuppressedWhileThePickerIsOpen()
    {
        // Unspread, the home pin sits on the portal: the game's double click puts a pin there, its
        // left click ticks the pin off and back on.
        Built("set Spread Clustered Pins = false", "map", "pinclick home twice", "pinclick home");
        Assert.Contains("game pin \"\" at 0 10 (ticked)", Run("show"));
        Assert.DoesNotContain("(ticked)", Run("pinclick home", "show"));

        // With the picker open, the game's own left and right clicks on that spot do nothing: the
        // pin is neither ticked nor removed.
        Run("map", "walk home", "pinclick home", "pinclick home right");
        Assert.DoesNotContain("(ticked)", Run("show"));
        Assert.Contains("game pin \"\" at 0 10", Run("show"));
    }

    [Fact]
    public void TheBoundPortalPinsKeyFlipsThePinsOnTheLargeMapWithNoPickerOpen()
    {
        Built("map");
        // While unbound the key does nothing; once bound it flips the pins and says so.
        Assert.DoesNotContain("message:", Run("key P"));

        Run("set Portal Pins Key = P");
        string pressed = Run("key P");
        Assert.Contains("message: Portal pins hidden", pressed);
        Assert.Contains("portal pins: 0", Run("show"));
        Assert.Contains("message: Portal pins shown", Run("key P"));

        // With a picker open the key is ignored and the setting stays on.
        Run("map", "walk home");
        Assert.DoesNotContain("message:", Run("key P"));
        Assert.Contains("Show Portal Pins = true", Run("get Show Portal Pins"));
    }

    [Fact]
    public void ThePadDrivesThePicker()
    {
        // Pressing down with nothing focused focuses the first row, far at 100 m.
        Built("walk home", "pad down");
        Assert.Contains("focus: [far  100 m]", Run("show"));

        // Two more downs and A reach the south row at 3611 m. That is the distance from home at 0
        // 10 to 3000 -2000: the square root of 3000 squared plus 2010 squared.
        Run("pad down", "pad down", "pad A");
        Assert.Contains("[Public: south  3611 m]", Run("show"));

        // B switches the map to small.
        Assert.Contains("map small", Run("pad B", "show"));

        // Y travels to the focused row, and after 5 s the player stands at south.
        Run("walk home", "pad down", "pad Y", "wait 5");
        Assert.Contains("player at 3000 1 -1999", Run("show"));

        // X moves focus to the search box.
        Run("walk south", "pad X");
        Assert.Contains("focus: Search", Run("show"));
    }

    [Fact]
    public void EscapeOrClosingThePickerEndsTypingInTheSearch()
    {
        // Escape ends typing in the search, so pad down moves onto a row again. With "fa" typed
        // that row is far's, and Y goes there.
        Built("walk home", "pad X", "type fa", "key Escape", "pad down", "pad Y", "wait 1");
        Assert.Contains("player at 100 1 11", Run("show"));

        // Closing the picker also ends typing, so on the next visit down focuses the far row.
        Run("walk home", "pad X", "click CloseX", "walk home", "pad down");
        Assert.Contains("focus: [far  100 m]", Run("show"));
    }

    [Fact]
    public void HoverOnAHubRowSelectsItForTheHomeButton()
    {
        // A hub named Central, 60 m west of home, is made from #4 before returning home.
        Built("build portal_wood -60 10", "walk #4", "click Make this portal a hub", "type Central", "click OK", "click CloseX",
            "walk home");
        // Set as home shows only after pointing at a hub row, and clicking it marks the row
        // (home).
        Assert.DoesNotContain("[Set as home]", Run("show"));

        Run("point Central");
        Assert.Contains("[Set as home]", Run("show"));
        Assert.Contains("[Central (home)  60 m]", Run("click Set as home", "show"));
    }

    [Fact]
    public void WithUseGameMapOffThePickerShowsThePlainMapPane()
    {
        // With the game map off, the picker shows its own pane at Start Zoom, fogged by default,
        // with pins for the destinations.
        string shown = Built("set Use Game Map = false", "set Start Zoom = 2", "walk home", "show");

        Assert.Contains("map pane: plain map with fog, zoom 2", shown);
        Assert.Contains("pane pin \"far\" grey", shown);
        Assert.Contains("pane pin \"south\" violet", shown);

        // Turning Hide Unexplored Map off removes the fog, and a click on a pane pin still
        // travels.
        Assert.Contains("map pane: plain map, zoom 2", Run("set Hide Unexplored Map = false", "click CloseX", "walk home", "show"));
        Assert.Contains("player at 3000 1 -1999", Run("pinclick south", "wait 5", "show"));

        // Turning the game map back on removes the pane.
        Assert.DoesNotContain("map pane", Run("set Use Game Map = true", "walk home", "show"));
    }

    [Fact]
    public void OnThePlainMapPaneTheChosenRowMarksItsPin()
    {
        // Pointing at a row marks that row's pane pin as selected.
        Assert.Contains("pane pin \"far\" grey (selected)", Built("set Use Game Map = false", "walk home", "point far", "show"));
    }

    [Fact]
    public void OnThePlainMapPaneTheHomeButtonTogglesTheHubThroughThePane()
    {
        Built("set Use Game Map = false", "build portal_wood -60 10", "walk #4", "click Make this portal a hub", "type Central",
            "click OK", "click CloseX", "walk home", "point Central");

        // The home button turns the hub's pane pin gold and adds (home), and Clear home removes
        // both.
        Assert.Contains("pane pin \"Central (home)\" gold", Run("click Set as home", "show"));
        Assert.Contains("pane pin \"Central\"", Run("click Clear home", "show"));
    }
}
