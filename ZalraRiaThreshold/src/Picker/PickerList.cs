namespace ZalraRia.Threshold.Picker;

using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

/// <summary>What is shown of one portal.</summary>
public sealed class PickerRow
{
    internal PickerRow(PortalEntry portal, PickerCategory category, string label, double distance, bool favourite)
    {
        Portal = portal;
        Category = category;
        Label = label;
        Distance = distance;
        IsFavourite = favourite;
    }

    public PortalEntry Portal { get; }

    public PickerCategory Category { get; }

    public string Label { get; }

    /// <summary>Ground distance from where the player stands.</summary>
    public double Distance { get; }

    public bool IsFavourite { get; }
}

/// <summary>The rows under one heading, in the order the heading is drawn.</summary>
public sealed class PickerGroup
{
    internal PickerGroup(PickerCategory category, IReadOnlyList<PickerRow> rows)
    {
        Category = category;
        Rows = rows;
    }

    public PickerCategory Category { get; }

    public IReadOnlyList<PickerRow> Rows { get; }
}

/// <summary>Everything the list depends on, named together.</summary>
public sealed class PickerQuery
{
    public PickerQuery(IReadOnlyList<PortalEntry> world, PortalEntry current, MapPoint player, AccessViewer viewer, bool accessModesEnabled, string search, SortOrder sort, FavouriteSet favourites, bool listUntagged, Func<MapPoint, bool> explored, PrefabFilter prefabs, bool stoneGroup = false)
    {
        World = world ?? Array.Empty<PortalEntry>();
        Current = current;
        Player = player;
        Viewer = viewer;
        AccessModesEnabled = accessModesEnabled;
        Search = search ?? "";
        Sort = sort;
        Favourites = favourites ?? new FavouriteSet(Array.Empty<string>());
        ListUntagged = listUntagged;
        Explored = explored;
        Prefabs = prefabs ?? PrefabFilter.Parse("");
        StoneGroup = stoneGroup;
    }

    public IReadOnlyList<PortalEntry> World { get; }

    /// <summary>The portal the player stands in, which is not a destination.</summary>
    public PortalEntry Current { get; }

    public MapPoint Player { get; }

    public AccessViewer Viewer { get; }

    public bool AccessModesEnabled { get; }

    public string Search { get; }

    public SortOrder Sort { get; }

    public FavouriteSet Favourites { get; }

    /// <summary>Whether portals with neither a tag nor a hub name are listed.</summary>
    public bool ListUntagged { get; }

    /// <summary>Which prefabs are listed, empty meaning every portal.</summary>
    public PrefabFilter Prefabs { get; }

    public bool StoneGroup { get; }

    /// <summary>Whether a position has been explored; null lists every portal.</summary>
    public Func<MapPoint, bool> Explored { get; }
}

public static class PickerList
{
    /// <summary>A hub is always under Hubs; with the stone group on, a portal that allows all items is under Stone; otherwise the heading follows the effective access mode.</summary>
    public static PickerCategory CategoryOf(PortalEntry portal, bool accessModesEnabled, bool stoneGroup = false)
    {
        if (portal.IsHub)
        {
            return PickerCategory.Hubs;
        }

        if (stoneGroup && portal.AllowsAllItems)
        {
            return PickerCategory.Stone;
        }

        return PortalAccessRules.EffectiveMode(portal.Mode, accessModesEnabled) switch
        {
            AccessMode.Private => PickerCategory.Private,
            AccessMode.Admin => PickerCategory.Admin,
            _ => PickerCategory.Public
        };
    }

    /// <summary>What is shown of a portal, its hub name or its tag.</summary>
    public static string LabelOf(PortalEntry portal) => portal.IsHub ? portal.HubName : portal.Tag;

    public static IReadOnlyList<PickerGroup> Build(PickerQuery query)
    {
        if (query == null)
        {
            throw new ArgumentNullException(nameof(query));
        }

        // The search is folded the same way as each label, so matching uses the same folding on
        // both sides.
        var words = TextFold.Fold(query.Search).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        var rows = new List<PickerRow>();
        foreach (PortalEntry portal in query.World)
        {
            // Identity, not position, so another portal standing at the same spot stays listed.
            if (query.Current != null && portal.Id.Equals(query.Current.Id))
            {
                continue;
            }

            // Untagged non-hub portals are listed only when ListUntagged is on.
            if (!query.Prefabs.Includes(portal.Prefab)
                || !(portal.IsHub || portal.IsTagged || query.ListUntagged)
                || !PortalAccessRules.MayTarget(portal, query.Viewer, query.AccessModesEnabled)
                || (query.Explored != null && !query.Explored(portal.Position)))
            {
                continue;
            }

            string label = LabelOf(portal);

            if (words.Length > 0)
            {
                string folded = TextFold.Fold(label);
                // Every word must appear in the label, in any order; "stone hub" matches "hub of
                // stone".
                if (!words.All(word => folded.Contains(word)))
                {
                    continue;
                }
            }

            // Favourites match by rounded position, so a new portal built at a favourite's spot
            // shows as a favourite.
            rows.Add(new PickerRow(portal, CategoryOf(portal, query.AccessModesEnabled, query.StoneGroup), label, portal.Position.FlatDistance(query.Player), query.Favourites.Contains(PortalKey.Of(portal.Position))));
        }

        var groups = new List<PickerGroup>();
        // Groups follow the enum's declared order, so reordering PickerCategory reorders the
        // headings.
        foreach (PickerCategory category in Enum.GetValues(typeof(PickerCategory)))
        {
            // Favourites are all drawn under Favorites and left out of their own heading, so each row
            // appears once.
            var members = rows.Where(r => category == PickerCategory.Favorites ? r.IsFavourite : !r.IsFavourite && r.Category == category).ToList();
            // Empty headings are left out of the result.
            if (Order(members, query.Sort).Any())
            {
                groups.Add(new PickerGroup(category, Order(members, query.Sort).ToList()));
            }
        }

        return groups;
    }

    /// <summary>Distance first under Distance, then the folded label; otherwise the folded label first, then distance.</summary>
    private static IEnumerable<PickerRow> Order(IEnumerable<PickerRow> rows, SortOrder sort)
    {
        return sort == SortOrder.Distance
            ? rows.OrderBy(r => r.Distance).ThenBy(r => TextFold.Fold(r.Label), StringComparer.Ordinal)
            : rows.OrderBy(r => TextFold.Fold(r.Label), StringComparer.Ordinal).ThenBy(r => r.Distance);
    }
}
