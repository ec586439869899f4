/*
 * Tests how PickerList.Build turns a world of portals into ordered groups of rows: the categories,
 * favourites, search, filters, access and sorting. Also tests PortalModeRules, which decides which
 * portals a teleport mode may enter and which named choices it offers.
 */
namespace ThresholdTests.Core;

using static Make;

public class PickerListTests
{
    /// <summary>
    /// An admin viewer with id 5, which also owns the private portals made below.
    /// </summary>
    private static readonly AccessViewer Admin = new(5, true);

    [Fact]
    public void Groups_in_order_with_favourites_once()
    {
        var bravo = Portal(hub: "Bravo", x: 10);
        var charlie = Portal("Charlie", x: 20);
        var world = new[]
        {
            Portal("Fox", x: 1, mode: AccessMode.Admin), Portal("Delta", x: 2), Portal("Echo", x: 3, mode: AccessMode.Private, owner: 5),
            Portal("Golf", x: 4, stone: true), charlie, Portal(hub: "Alpha", x: 5), bravo,
        };
        var groups = PickerList.Build(Query(world, favourites: Favs(bravo, charlie), stoneGroup: true, viewer: Admin));
        // A favourite appears only under Favorites, not again in its own group. Hub rows are
        // labelled by hub name.
        Assert.Equal("Favorites:Bravo,Charlie|Hubs:Alpha|Stone:Golf|Private:Echo|Public:Delta|Admin:Fox", Shape(groups));
    }

    [Fact]
    public void Category_of_a_portal()
    {
        var stoneHub = Portal(hub: "H", stone: true, mode: AccessMode.Private);
        var stone = Portal("S", stone: true, mode: AccessMode.Private);
        // Being a hub outranks being stone. Without the stone group a private stone portal goes
        // under Private, and with modes off it goes under Public.
        Assert.Equal(PickerCategory.Hubs, PickerList.CategoryOf(stoneHub, true, stoneGroup: true));
        Assert.Equal(PickerCategory.Private, PickerList.CategoryOf(stone, true));
        Assert.Equal(PickerCategory.Public, PickerList.CategoryOf(stone, accessModesEnabled: false));
    }

    [Fact]
    public void Current_portal_left_out_by_id()
    {
        var here = Portal("Here", x: 7);
        var twin = Portal("Twin", x: 7);
        // The twin shares the current portal's position but is kept, because exclusion goes by id.
        Assert.Equal("Public:Twin", Shape(PickerList.Build(Query(new[] { here, twin }, current: here))));
    }

    [Fact]
    public void Search_folds_and_matches_every_word()
    {
        var world = new[] { Portal("Straße  Café"), Portal("Cafe"), Portal("Strasse") };
        // Search ignores case and matches ß against ss and é against e. Every search word must
        // match, so "Cafe" and "Strasse" each fail one word. The row keeps its original label.
        Assert.Equal("Public:Straße  Café", Shape(PickerList.Build(Query(world, search: "  CAFE\tstrasse "))));
    }

    [Theory]
    [InlineData(false, "Hubs:Hub|Public:Tagged")]
    [InlineData(true, "Hubs:Hub|Public:,Tagged")]
    public void Untagged_portals_are_listed_only_when_asked(bool listUntagged, string shape)
    {
        var world = new[] { Portal("Tagged", x: 1), Portal("", x: 2), Portal(hub: "Hub", x: 3) };
        Assert.Equal(shape, Shape(PickerList.Build(Query(world, listUntagged: listUntagged))));
    }

    [Fact]
    public void Unexplored_and_unlisted_prefabs_are_hidden()
    {
        var world = new[] { Portal("Near", x: 10), Portal("Far", x: 500), Portal("Wood", x: 20, prefab: "portal_wood_2") };
        // The prefab list is trimmed and matched exactly, so portal_wood_2 is not listed.
        var groups = PickerList.Build(Query(world, explored: p => p.X < 100, prefabs: " portal_wood, portal_stone"));
        Assert.Equal("Public:Near", Shape(groups));
    }

    [Fact]
    public void Portals_the_viewer_may_not_target_are_hidden()
    {
        var world = new[] { Portal("Mine", mode: AccessMode.Private, owner: 5), Portal("Theirs", mode: AccessMode.Private, owner: 6), Portal("Adm", mode: AccessMode.Admin) };
        // A non-admin sees only their own private portal: not someone else's, and not an Admin
        // portal.
        Assert.Equal("Private:Mine", Shape(PickerList.Build(Query(world, viewer: new AccessViewer(5, false)))));
    }

    [Theory]
    [InlineData(SortOrder.Name, "Public:apple,Banana,cherry")]
    [InlineData(SortOrder.Distance, "Public:cherry,Banana,apple")]
    public void Rows_sort_by_folded_name_or_by_distance(SortOrder sort, string shape)
    {
        var world = new[] { Portal("Banana", x: 20), Portal("apple", x: 30), Portal("cherry", z: 10) };
        Assert.Equal(shape, Shape(PickerList.Build(Query(world, sort: sort))));
    }

    [Fact]
    public void Target_teleport_enters_tagged_only()
    {
        // Default mode does not route at all. Map mode enters untagged portals, while
        // TargetTeleport needs a tag.
        Assert.False(PortalModeRules.Routes(TeleportMode.Default));
        Assert.True(PortalModeRules.CanEnter(TeleportMode.Map, Portal()));
        Assert.False(PortalModeRules.CanEnter(TeleportMode.TargetTeleport, Portal()));
        Assert.True(PortalModeRules.CanEnter(TeleportMode.TargetTeleport, Portal("T")));
    }

    [Fact]
    public void Named_choices_order()
    {
        var fav = Portal("Zulu", x: 1);
        var world = new[] { Portal("beta", x: 2), Portal("", x: 3), Portal(hub: "Hub", x: 4), Portal("Alpha", x: 5), fav };
        var tags = PortalModeRules.NamedChoices(Query(world, favourites: Favs(fav))).Select(r => r.Portal.Tag);
        // Favourites come first, then tagged portals by name regardless of case. Untagged portals
        // and hubs without a tag are left out.
        Assert.Equal(new[] { "Zulu", "Alpha", "beta" }, tags);
    }
}
