/*
 * Tests the map side of the picker: MapPinPlan orders pins and marks home, stone and mode;
 * PickerView pairs picker lines with pins; OrdinaryMapPins builds, labels, scales and shows pins;
 * and PinSpread moves pins that overlap. All of them start from the same grouped list, built with
 * Here as the current portal for viewer 5.
 */
namespace ThresholdTests.Core;

using static Make;
using O = ZalraRia.Threshold.Map.OrdinaryMapPins;

public class MapTests
{
    /// <summary>
    /// HubA and Tagged are private and owned by the viewer. Tagged is stone, and Here is untagged.
    /// </summary>
    private static readonly PortalEntry HubA = Portal(hub: "A", x: 10, mode: AccessMode.Private, owner: 5), HubB = Portal(hub: "B", x: 20),
        Tagged = Portal("C", x: 30, stone: true, mode: AccessMode.Private, owner: 5), Here = Portal("", x: 40);

    private static IReadOnlyList<PickerGroup> Groups() => PickerList.Build(Query(new[] { HubA, HubB, Tagged, Here }, Here, viewer: new AccessViewer(5, false)));

    [Fact]
    public void Pin_plan_order_and_marks()
    {
        MapPinPlan plan = MapPinPlan.Build(Groups(), Here, HubB, " 20/0/0 ", accessModesEnabled: false, highlightStone: true);
        // Destinations come first, then the Here pin, then the player pin.
        Assert.Equal(new[] { MapPinKind.Hub, MapPinKind.Hub, MapPinKind.Portal, MapPinKind.Here, MapPinKind.Player }, plan.Pins.Select(p => p.Kind));
        // ReturnHubIndex 1 is HubB, and the home key " 20/0/0 " is trimmed to match HubB at x 20.
        Assert.Equal((3, 3, 4, 1), (plan.DestinationCount, plan.HereIndex, plan.PlayerIndex, plan.ReturnHubIndex));
        Assert.Equal(new[] { false, true, false, false, false }, plan.Pins.Select(p => p.IsHome));
        Assert.Equal(new[] { false, false, true, false, false }, plan.Pins.Select(p => p.IsStone));
        // With modes off, every pin reads Public even though HubA and Tagged are private.
        Assert.All(plan.Pins, p => Assert.Equal(AccessMode.Public, p.Mode));
        // IndexOf and DestinationAt cover destinations only, so the Here pin has no index there.
        Assert.Equal((-1, 2), (plan.IndexOf(Here.Id), plan.IndexOf(Tagged.Id)));
        Assert.Equal((null, null, HubA), (plan.DestinationAt(3), plan.HomeCandidateAt(2), plan.HomeCandidateAt(0)));
    }

    [Fact]
    public void No_here_pin_outside_a_portal()
    {
        MapPinPlan plan = MapPinPlan.Build(Groups(), null, Portal(hub: "Gone"));
        // With no current portal there is no Here pin. A return hub that is not listed gets −1.
        // Modes default to on, so HubA stays Private.
        Assert.Equal((-1, -1, AccessMode.Private), (plan.HereIndex, plan.ReturnHubIndex, plan.Pins[0].Mode));
        Assert.Equal(3, O.Build(Groups(), true).Count);
    }

    [Fact]
    public void Picker_lines_pair_with_pins()
    {
        PickerView view = PickerView.Build(Groups(), Here, null, "10/0/0");
        Assert.Equal(new[] { PickerLineKind.Header, PickerLineKind.Portal, PickerLineKind.Portal, PickerLineKind.Header, PickerLineKind.Portal }, view.Lines.Select(l => l.Kind));
        Assert.Equal((1, 4, -1), (view.LineOfPin(0), view.LineOfPin(2), view.LineOfPin(3)));
        Assert.Same(Tagged, view.Destination(4));
        // HubA at 10/0/0 is the home, so its line offers clearing it. Another hub offers setting
        // it. Headers and non-hubs offer nothing.
        Assert.Equal(("picker_clear_home", "picker_set_home", null, null), (view.HomeActionKey(1), view.HomeActionKey(2), view.HomeActionKey(4), view.HomeActionKey(0)));
        // Standing at the untagged Here portal offers making it a hub.
        Assert.Equal(SourceHubAction.SetHub, view.SourceHub);
    }

    [Fact]
    public void Source_hub_action()
    {
        Assert.Equal(SourceHubAction.ClearHub, PickerView.Build(Groups(), HubA, null, null).SourceHub);
        Assert.Equal(SourceHubAction.None, PickerView.Build(Groups(), Tagged, null, null).SourceHub);
        Assert.Equal(SourceHubAction.None, PickerView.Build(Groups(), null, null, null).SourceHub);
    }

    [Theory]
    [InlineData(true, true, false, true, true, true)]
    [InlineData(true, true, false, true, false, false)]
    [InlineData(true, true, true, false, true, false)]
    public void Own_pins_show_on_the_large_map(bool ui, bool active, bool pins, bool large, bool session, bool shows)
        => Assert.Equal(shows, O.Shows(ui, active, pins, large, session));

    [Fact]
    public void Pin_labels()
    {
        var pins = O.Build(PickerList.Build(Query(new[] { HubB, Here })), true);
        // With labels off a hub label is empty, and the untagged Here pin takes the fallback "?".
        Assert.Equal(("B", "", "?"), (O.Label(pins[0], true, "?"), O.Label(pins[0], false, "?"), O.Label(pins[1], true, "?")));
    }

    [Fact]
    public void Map_points_scale_into_the_panel()
    {
        // The view has an origin of (0.25, 0.5), a span of (0.5, 0.25) and a panel of 200 × 100.
        // So 0.5 maps to (0.5 − 0.25) ÷ 0.5 × 200 = 100, and 0.625 to 50. A point exactly on the
        // left edge, 0.25, is not visible.
        var view = new MapView(0.25f, 0.5f, 0.5f, 0.25f, 200f, 100f);
        Assert.Equal(new PinPoint(100f, 50f), O.ToGui(0.5f, 0.625f, view));
        Assert.True(O.Visible(0.3f, 0.6f, view));
        Assert.False(O.Visible(0.25f, 0.6f, view));
    }

    [Fact]
    public void Close_pins_spread_on_a_ring()
    {
        // The two pins at the same point move 2 above and below it, half the spacing of 4. The
        // lone pin stays put and labels below. With spreading off the positions are copied
        // unchanged.
        var points = new[] { new PinPoint(10, 10), new PinPoint(10, 10), new PinPoint(50, 50) };
        var positions = new List<PinPoint>();
        var sides = new List<LabelSide>();
        PinSpread.LayoutInto(points, 4f, true, positions, sides);
        Assert.Equal(new[] { new PinPoint(10, 12), new PinPoint(10, 8), points[2] }, positions.Select(p => new PinPoint(MathF.Round(p.X, 3), MathF.Round(p.Y, 3))));
        Assert.Equal(new[] { LabelSide.Above, LabelSide.Below, LabelSide.Below }, sides);
        PinSpread.LayoutInto(points, 4f, false, positions, sides);
        Assert.Equal(points, positions);
    }
}
