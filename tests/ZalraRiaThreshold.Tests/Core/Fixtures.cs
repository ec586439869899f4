/*
 * Global usings shared by every test file, plus Make, the factory for test portals, picker queries
 * and favourites. Portal gives each call a fresh id from a shared counter, so portals made
 * anywhere never collide unless an id is passed.
 */
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using Xunit;
global using ZalraRia.Threshold.Access;
global using ZalraRia.Threshold.Config;
global using ZalraRia.Threshold.Conversion;
global using ZalraRia.Threshold.Integration;
global using ZalraRia.Threshold.Map;
global using ZalraRia.Threshold.Picker;
global using ZalraRia.Threshold.Portals;
global using ZalraRia.Threshold.Routing;

namespace ThresholdTests.Core;

internal static class Make
{
    private static int next;

    public static PortalEntry Portal(string tag = "", float x = 0, float z = 0, AccessMode mode = AccessMode.Public,
        long owner = 0, string hub = "", bool stone = false, string prefab = "portal_wood", uint id = 0)
        => new(new PortalId(1, id != 0 ? id : (uint)System.Threading.Interlocked.Increment(ref next) + 1000),
            prefab, tag, new MapPoint(x, 0, z), mode, owner, hub, stone);

    /// <summary>
    /// The query always uses (0, 0, 0) as the viewer position, which distance sorting measures
    /// from.
    /// </summary>
    public static PickerQuery Query(IReadOnlyList<PortalEntry> world, PortalEntry current = null, string search = "",
        SortOrder sort = SortOrder.Name, FavouriteSet favourites = null, bool listUntagged = true,
        Func<MapPoint, bool> explored = null, string prefabs = "", bool stoneGroup = false, AccessViewer viewer = default)
        => new(world, current, new MapPoint(0, 0, 0), viewer, true, search, sort, favourites, listUntagged, explored,
            PrefabFilter.Parse(prefabs), stoneGroup);

    /// <summary>
    /// Favourites are keyed by position, not by id.
    /// </summary>
    public static FavouriteSet Favs(params PortalEntry[] portals) => new(portals.Select(p => PortalKey.Of(p.Position)));

    /// <summary>"Heading:label,label|Heading:..."</summary>
    public static string Shape(IReadOnlyList<PickerGroup> groups)
        => string.Join("|", groups.Select(g => g.Category + ":" + string.Join(",", g.Rows.Select(r => r.Label))));
}
