using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Access;

/// <summary>Who asks to edit hubs, as the host sees them.</summary>
public readonly struct HubEditor
{
    public HubEditor(long playerId, bool isAdminOrHost)
    {
        PlayerId = playerId;
        IsAdminOrHost = isAdminOrHost;
    }

    public long PlayerId { get; }
    public bool IsAdminOrHost { get; }
}

/// <summary>One existing hub: the portal that owns it and its name.</summary>
public readonly struct HubSlot
{
    public HubSlot(string key, string name)
    {
        Key = key ?? "";
        Name = HubRules.NormalizeName(name);
    }

    /// <summary>The key of the hub's portal.</summary>
    public string Key { get; }

    /// <summary>Already normalized: see HubRules.NormalizeName.</summary>
    public string Name { get; }
}

/// <summary>
/// The outcome of PlanSet: either a refusal, or the hub marks to clear.
/// </summary>
public sealed class HubPlan
{
    internal HubPlan(HubRefusal refusal, IReadOnlyList<string> clear)
    {
        Refusal = refusal;
        Clear = clear;
    }

    public HubRefusal Refusal { get; }

    /// <summary>Portal keys whose hub mark must be cleared. Empty on refusal.</summary>
    public IReadOnlyList<string> Clear { get; }
}

/// <summary>Pure rules for hubs.</summary>
public static class HubRules
{
    /// <summary>Longest hub name kept.</summary>
    public const int MaxNameLength = 32;

    /// <summary>Who may give or clear a hub.</summary>
    public static HubRefusal MayEdit(HubEditing mode, long creator, HubEditor editor)
        => mode switch
        {
            HubEditing.Anyone => HubRefusal.None,
            HubEditing.CreatorOrAdmin => editor.IsAdminOrHost || (creator != 0 && creator == editor.PlayerId)
                ? HubRefusal.None
                : HubRefusal.NotCreatorOrAdmin,
            _ => editor.IsAdminOrHost ? HubRefusal.None : HubRefusal.NotAdmin,
        };

    /// <summary>A hub's name, as the map and the list show it. Control characters become
    /// spaces, so a pasted newline cannot split a widget.</summary>
    public static string NormalizeName(string name)
    {
        if (name == null) return "";
        var kept = new System.Text.StringBuilder(name.Length);
        foreach (var c in name)
            kept.Append(char.IsControl(c) ? ' ' : c);
        var s = kept.ToString().Trim();
        // The cut comes after trimming, and its tail is trimmed again, so a 40-character name
        // becomes its first 32 characters minus any trailing spaces; a cut through a surrogate
        // pair drops its first half too.
        return PortalEditCodec.Cut(s, MaxNameLength).TrimEnd();
    }

    /// <summary>
    /// What making one portal a hub changes. With one hub allowed, every other hub
    /// is cleared; with more, an existing name is refused and a full set refuses
    /// a new hub.
    /// </summary>
    public static HubPlan PlanSet(IReadOnlyList<HubSlot> current, HubSlot target, int maxHubs, bool targetTagged)
    {
        if (current == null) throw new ArgumentNullException(nameof(current));

        var nothing = Array.Empty<string>();
        // Tagged portals are never made hubs, whatever other checks would allow.
        if (targetTagged)
            return new HubPlan(HubRefusal.TaggedPortal, nothing);
        // A blank name is refused.
        if (target.Name.Length == 0)
            return new HubPlan(HubRefusal.EmptyName, nothing);

        // The target keeps its own entry if it was already a hub: making it again
        // renames it instead of being refused for a name it already holds.
        var rest = current.Where(h => h.Key != target.Key).ToList();
        // Name clashes ignore case, so "Home" blocks "home" on another portal.
        if (rest.Any(h => string.Equals(h.Name, target.Name, StringComparison.OrdinalIgnoreCase)))
            return new HubPlan(HubRefusal.NameTaken, nothing);

        // Renaming an existing hub clears nothing and meets no limit.
        if (rest.Count != current.Count)
            return new HubPlan(HubRefusal.None, nothing);

        // maxHubs is clamped to the setting's range of 1 to 20, so 0 or a negative number acts as
        // 1.
        var limit = ThresholdSettings.Hubs.MaxHubs.Normalize(maxHubs);
        if (limit == 1)
            return new HubPlan(HubRefusal.None, rest.Select(h => h.Key).ToList());
        // With a limit of 3 and 3 existing hubs elsewhere, a new hub is refused; nothing is
        // cleared to make room.
        return rest.Count < limit
            ? new HubPlan(HubRefusal.None, nothing)
            : new HubPlan(HubRefusal.LimitReached, nothing);
    }

    /// <summary>
    /// The hub nearest to a point, ties broken by hub name; null when there is none.
    /// </summary>
    public static PortalEntry NearestHub(MapPoint from, IEnumerable<PortalEntry> portals)
        => (portals ?? Enumerable.Empty<PortalEntry>())
            .Where(p => p.IsHub)
            .OrderBy(p => p.Position.FlatDistance(from))
            .ThenBy(p => p.HubName, StringComparer.Ordinal)
            .FirstOrDefault();
}
