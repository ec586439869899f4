/*
 * Declares every Threshold setting once, as static fields grouped into nested classes by config
 * section, each with its key, default, range or text normaliser and scope, then gathers them into
 * the read-only All list. LockableLocalIds is built from All and keeps the ids of visible Local
 * settings. ParseLocked reads the server's Locked Player Settings text against that set.
 * SettingText holds the normalisers that the text settings pass in, each of which turns arbitrary
 * input into a usable value. In C#, static initializers run in textual order, so All has to stay
 * above LockableLocalIds: moved below it, All would still be null when LockableLocalIds reads it,
 * and the type initializer would throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Access;

namespace ZalraRia.Threshold.Config;

/// <summary>The registry of every Threshold setting, each declared once.</summary>
public static class ThresholdSettings
{
    public static class General
    {
        /// <summary>
        /// Every field in this class passes this Section as its first argument, so renaming it
        /// moves all of them together.
        /// </summary>
        public const string Section = "1 - General";
        public static readonly ThresholdSetting<bool> Enabled = ThresholdSetting.Toggle(
            Section, "Enabled", true, SettingScope.ServerAuthoritative,
            "Whole product. Off: portals pair by tag as in the game.");

        /// <summary>
        /// The enum default is qualified with Config because, inside this class, the bare name
        /// TeleportMode binds to the field being declared, whose type is
        /// ThresholdSetting&lt;TeleportMode&gt; rather than the enum, so TeleportMode.Map would not
        /// compile.
        /// </summary>
        public static readonly ThresholdSetting<TeleportMode> TeleportMode = ThresholdSetting.Choice(
            Section, "Teleport Mode", Config.TeleportMode.Map, SettingScope.ServerAuthoritative,
            "Map: integrated map and list. TargetTeleport: named destinations in a dropdown, then Teleport. Default: portals pair by matching tag, as in the game; portal access modes and icons are off. Quick jumps and sea gates work in every mode.");

        public static readonly ThresholdSetting<OreTransportMode> OreTransport = ThresholdSetting.Choice(
            Section, "Ore Transport", OreTransportMode.FromStoneToWood, SettingScope.ServerAuthoritative,
            "Routed trips: Blocked keeps ordinary item restrictions; StoneToStone allows restricted items only between portals that allow all items; FromStoneToWood preserves the game's source-portal rule; All allows restricted items from every portal. Hard item blocks and world restrictions remain.");

        /// <summary>
        /// The value goes through SettingText.NameList, so the stored list is trimmed, has no blank
        /// entries and keeps only the first of any duplicates.
        /// </summary>
        public static readonly ThresholdSetting<string> PortalPrefabs = ThresholdSetting.Text(
            Section, "Portal Prefabs", "", SettingScope.ServerAuthoritative,
            "Comma list of portal prefab names in the list. Empty: every prefab with a portal component, modded ones included.",
            SettingText.NameList);

        public static readonly ThresholdSetting<bool> ListUntaggedPortals = ThresholdSetting.Toggle(
            Section, "List Untagged Portals", true, SettingScope.ServerAuthoritative,
            "Untagged portals are destinations too, as in Wayfare. Off: only tagged portals and hubs.");

        public static readonly ThresholdSetting<bool> OnlyExploredPortals = ThresholdSetting.Toggle(
            Section, "Only Explored Portals", false, SettingScope.ServerAuthoritative,
            "Portals in map areas the player has not explored are hidden from the list and the map.");

        /// <summary>
        /// ParseLocked reads this text and keeps only ids in LockableLocalIds, so naming a
        /// server-scoped or hidden setting here locks nothing.
        /// </summary>
        public static readonly ThresholdSetting<string> LockedPlayerSettings = ThresholdSetting.Text(
            Section, "Locked Player Settings", "", SettingScope.ServerAuthoritative,
            "Comma list of player settings (Section.Key) the server forces on every player.",
            SettingText.NameList);
    }

    public static class Hubs
    {
        public const string Section = "2 - Hubs";
        public static readonly ThresholdSetting<ReturnToHubMode> ReturnToHub = ThresholdSetting.Choice(
            Section, "Return To Hub", ReturnToHubMode.Always, SettingScope.Local,
            "The Return To Hub button on the travel map (every portal opens the map when walked into). Always: at every portal that is not a hub, to your home hub (set from a hub on the map; no button until one is usable). UnpairedOnly: only at portals without a tag pair. Off: no button.");
        /// <summary>
        /// HubRules.MayEdit reads this value: Anyone refuses no one, CreatorOrAdmin lets through an
        /// admin or host or the portal's non-zero creator, and every other value admits admins and
        /// hosts only. As with TeleportMode, the default is qualified with Config because the bare
        /// name is the field itself.
        /// </summary>
        public static readonly ThresholdSetting<HubEditing> HubEditing = ThresholdSetting.Choice(
            Section, "Hub Editing", Config.HubEditing.Anyone, SettingScope.ServerAuthoritative,
            "Who may make a portal a hub or clear it.");
        /// <summary>
        /// HubRules.PlanSet passes its maxHubs through this setting's Normalize. A result of 1
        /// makes a new hub clear every other hub instead of refusing it. A larger limit refuses a
        /// new hub once that many other hubs exist, while renaming an existing hub is never
        /// limited.
        /// </summary>
        public static readonly ThresholdSetting<int> MaxHubs = ThresholdSetting.Integer(
            Section, "Max Hubs", 1, 1, 20, SettingScope.ServerAuthoritative,
            "Named hubs per world. Each tagged portal returns to its nearest hub.");
    }

    public static class Access
    {
        public const string Section = "3 - Access";
        /// <summary>
        /// When this is off, PortalAccessRules.EffectiveMode treats every stored mode as Public,
        /// but the stored mode itself is left alone, so turning it back on restores Private and
        /// Admin portals as they were.
        /// </summary>
        public static readonly ThresholdSetting<bool> AccessModesEnabled = ThresholdSetting.Toggle(
            Section, "Access Modes Enabled", true, SettingScope.ServerAuthoritative,
            "Owners may make their portals Private; admins may also make them Admin. Off: every portal is Public.");
        public static readonly ThresholdSetting<AccessMode> DefaultAccessMode = ThresholdSetting.Choice(
            Section, "Default Access Mode", AccessMode.Public, SettingScope.ServerAuthoritative,
            "Access mode of a newly built portal.");
    }

    public static class Picker
    {
        public const string Section = "4 - Picker";
        public static readonly ThresholdSetting<SortOrder> Sort = ThresholdSetting.Choice(
            Section, "Sort", SortOrder.Name, SettingScope.Local,
            "How portals are ordered inside each group of the picker: Name sorts them alphabetically, Distance puts the nearest first.");
        public static readonly ThresholdSetting<string> TagEditKey = ThresholdSetting.Hotkey(
            Section, "Tag Edit Key", "E + LeftShift",
            "On a hub: open the game's tag input instead of the picker.");
        public static readonly ThresholdSetting<string> ModeCycleKey = ThresholdSetting.Hotkey(
            Section, "Mode Cycle Key", "E + LeftAlt",
            "On your own portal: cycle its access mode (Shift + E is the tag edit key).");
        public static readonly ThresholdSetting<bool> HighlightStonePortals = ThresholdSetting.Toggle(
            Section, "Highlight Stone Portals", true, SettingScope.Local,
            "Portals that let every item through (the game's stone portal) get their own Stone Portals group in the list and gray pins on the maps, so destinations for ore are easy to find. Off: they sort into their access group with the usual colors.");
    }

    public static class Map
    {
        public const string Section = "5 - Map";
        public static readonly ThresholdSetting<bool> UseGameMap = ThresholdSetting.Toggle(
            Section, "Use Game Map", true, SettingScope.Local,
            "Show the game's own map image in the picker. Off: a plain fallback map.");
        public static readonly ThresholdSetting<bool> HideUnexploredMap = ThresholdSetting.Toggle(
            Section, "Hide Unexplored Map", true, SettingScope.Local,
            "Fallback map only: cover unexplored areas with fog.");
        public static readonly ThresholdSetting<bool> ShowMapLabels = ThresholdSetting.Toggle(
            Section, "Show Map Labels", true, SettingScope.Local,
            "Show portal tags beside their pins.");
        public static readonly ThresholdSetting<float> StartZoom = ThresholdSetting.Number(
            Section, "Start Zoom", 1f, 0.25f, 8f, SettingScope.Local,
            "Picker map zoom when it opens.");
        public static readonly ThresholdSetting<bool> ShowPortalPins = ThresholdSetting.Toggle(
            Section, "Show Portal Pins", true, SettingScope.Local,
            "Show the portals you may use as pins on the ordinary map, apart from your own pins.");
        public static readonly ThresholdSetting<bool> SpreadClusteredPins = ThresholdSetting.Toggle(
            Section, "Spread Clustered Pins", true, SettingScope.Local,
            "Spread pins of portals standing close together so they do not overlap.");
        public static readonly ThresholdSetting<string> PortalPinsKey = ThresholdSetting.Hotkey(
            Section, "Portal Pins Key", "",
            "On the open large map: show or hide the portal pins (turns Show Portal Pins on or off). Unbound by default; Show Portal Pins is also a setting.");
    }

    public static class Fuel
    {
        public const string Section = "6 - Fuel";
        public static readonly ThresholdSetting<bool> FuelEnabled = ThresholdSetting.Toggle(
            Section, "Fuel Enabled", false, SettingScope.ServerAuthoritative,
            "Each trip Threshold routes consumes Fuel Amount of Fuel Item from the traveler's inventory. Ignore Teleport Restrictions waives it.");
        /// <summary>
        /// SettingText.ItemName trims the value and falls back to GreydwarfEye when it is blank or
        /// holds a character outside letters, digits, underscore, hyphen and parentheses.
        /// </summary>
        public static readonly ThresholdSetting<string> FuelItem = ThresholdSetting.Text(
            Section, "Fuel Item", "GreydwarfEye", SettingScope.ServerAuthoritative,
            "Item prefab name consumed per trip.",
            v => SettingText.ItemName(v, "GreydwarfEye"));
        public static readonly ThresholdSetting<int> FuelAmount = ThresholdSetting.Integer(
            Section, "Fuel Amount", 1, 1, 50, SettingScope.ServerAuthoritative,
            "Items consumed per trip.");
    }

    public static class Jumps
    {
        public const string Section = "7 - Jumps";
        public static readonly ThresholdSetting<bool> QuickPortals = ThresholdSetting.Toggle(
            Section, "Quick Portals", true, SettingScope.ServerAuthoritative,
            "Near portals jump quicker than the game's 8 s, down to Quick Portal Seconds.");
        public static readonly ThresholdSetting<float> QuickPortalRange = ThresholdSetting.Number(
            Section, "Quick Portal Range", 10000f, 10f, 20000f, SettingScope.ServerAuthoritative,
            "Map meters between two portals at which a jump takes the game's full 8 s.");
        public static readonly ThresholdSetting<float> QuickPortalSeconds = ThresholdSetting.Number(
            Section, "Quick Portal Seconds", 0.5f, 0f, 8f, SettingScope.ServerAuthoritative,
            "Seconds a jump takes between portals side by side.");
        public static readonly ThresholdSetting<bool> ScreenOnlyWhenLoading = ThresholdSetting.Toggle(
            Section, "Screen Only When Loading", true, SettingScope.Local,
            "A jump into an area already loaded keeps the screen clear.");
        public static readonly ThresholdSetting<bool> QuickAreaLoading = ThresholdSetting.Toggle(
            Section, "Quick Area Loading", true, SettingScope.Local,
            "After a long jump the land around you loads as fast as your PC allows.");
        public static readonly ThresholdSetting<float> ArrivalProtectionSeconds = ThresholdSetting.Number(
            Section, "Arrival Protection Seconds", 3f, 0f, 30f, SettingScope.ServerAuthoritative,
            "After a portal trip you take no damage and creatures do not target you for this long. 0: off.");
    }

    public static class Tames
    {
        /// <summary>
        /// Tames reuses the Jumps section string, so these four settings sit in the same config
        /// section as the Jumps ones, and their keys must not repeat a Jumps key.
        /// </summary>
        public const string Section = "7 - Jumps";
        public static readonly ThresholdSetting<bool> BringTames = ThresholdSetting.Toggle(
            Section, "Bring Tames", false, SettingScope.ServerAuthoritative,
            "Tames following you (follow command) within Tame Radius come through the portal with you. Off: they stay, as in the game.");
        public static readonly ThresholdSetting<float> TameRadius = ThresholdSetting.Number(
            Section, "Tame Radius", 10f, 1f, 50f, SettingScope.ServerAuthoritative,
            "Meters around you in which following tames come along.");
        public static readonly ThresholdSetting<int> MaxTames = ThresholdSetting.Integer(
            Section, "Max Tames", 5, 1, 20, SettingScope.ServerAuthoritative,
            "Most tames that come along per trip, nearest first.");
        public static readonly ThresholdSetting<bool> BringCarts = ThresholdSetting.Toggle(
            Section, "Bring Carts", true, SettingScope.ServerAuthoritative,
            "The cart you are pulling comes through the portal with you, its load intact, and stands in front of you on arrival. A cart carrying ores or other restricted items follows Ore Transport: by default it passes only from a stone portal. Off: the cart stays, as in the game.");
    }

    public static class SeaGates
    {
        public const string Section = "8 - Sea Gates";
        public static readonly ThresholdSetting<bool> Enabled = ThresholdSetting.Toggle(
            Section, "Enabled", false, SettingScope.ServerAuthoritative,
            "Sea gates: two pillars open a portal for ships. Experimental, off by default.");
        /// <summary>
        /// SettingText.Recipe rewrites a valid value in canonical form and replaces the whole value
        /// with this same default on any bad pair. For example, " Stone : 010 ,Wood:3" becomes
        /// "Stone:10,Wood:3", while "Stone:0" or "Stone" alone yields the full default recipe.
        /// </summary>
        public static readonly ThresholdSetting<string> PillarRecipe = ThresholdSetting.Text(
            Section, "Pillar Recipe", "Stone:10,FineWood:5,GreydwarfEye:5,SurtlingCore:1", SettingScope.ServerAuthoritative,
            "What one pillar costs, as Item:Amount pairs.",
            v => SettingText.Recipe(v, "Stone:10,FineWood:5,GreydwarfEye:5,SurtlingCore:1"));
        public static readonly ThresholdSetting<float> MinGateWidth = ThresholdSetting.Number(
            Section, "Min Gate Width", 10f, 2f, 50f, SettingScope.ServerAuthoritative,
            "Closest two pillars may stand to pair, in meters.");
        public static readonly ThresholdSetting<float> MaxGateWidth = ThresholdSetting.Number(
            Section, "Max Gate Width", 15f, 2f, 50f, SettingScope.ServerAuthoritative,
            "Farthest two pillars may stand to pair, in meters.");
        public static readonly ThresholdSetting<float> MinWaterDepth = ThresholdSetting.Number(
            Section, "Min Water Depth", 1f, 0f, 20f, SettingScope.ServerAuthoritative,
            "Water depth a gate needs, in meters.");
        public static readonly ThresholdSetting<float> ProtectionSeconds = ThresholdSetting.Number(
            Section, "Protection Seconds", 5f, 0f, 60f, SettingScope.ServerAuthoritative,
            "After a jump, the ship and its crew take no damage for this long.");
        public static readonly ThresholdSetting<float> CrewWaitSeconds = ThresholdSetting.Number(
            Section, "Crew Wait Seconds", 20f, 0f, 120f, SettingScope.ServerAuthoritative,
            "How long the crew waits for the ship before being set ashore.");
    }

    public static class Cheats
    {
        public const string Section = "9 - Cheats";
        public static readonly ThresholdSetting<bool> IgnoreTeleportRestrictions = ThresholdSetting.Toggle(
            Section, "Ignore Teleport Restrictions", false, SettingScope.Cheat,
            "Carry anything through portals and sea gates, ores and metals included, and travel without fuel. Off by default; the server decides in multiplayer.",
            false);
        public static readonly ThresholdSetting<bool> TeleportListedItems = ThresholdSetting.Toggle(
            Section, "Teleport Listed Items", false, SettingScope.Cheat,
            "Carry the items named in Listed Items through portals Threshold routes, even where the game forbids them. Fuel still applies. Off by default; the server decides in multiplayer.",
            false);
        /// <summary>
        /// Normalised by NameList with ordinal comparison, so "ironore" and "IronOre" count as
        /// different names and both would be kept.
        /// </summary>
        public static readonly ThresholdSetting<string> ListedItems = ThresholdSetting.Text(
            Section, "Listed Items", "CopperOre,Copper,TinOre,Tin,Bronze,CopperScrap,IronScrap,IronOre,Iron,SilverOre,Silver,BlackMetalScrap,BlackMetal,FlametalOre,Flametal,FlametalOreNew,FlametalNew", SettingScope.ServerAuthoritative,
            "Comma list of item prefab names Teleport Listed Items lets through (default: ores and metals).",
            SettingText.NameList);
    }

    public static class Internal
    {
        public const string Section = "Internal";
        /// <summary>
        /// hidden: true keeps this Local setting out of LockableLocalIds, so a server can never
        /// lock it. The normaliser only trims, with null becoming empty.
        /// </summary>
        public static readonly ThresholdSetting<string> ImportedFrom = ThresholdSetting.Text(
            Section, "Imported From", "", SettingScope.Local,
            "Converter marker: source configs already imported. Managed by Threshold.",
            v => (v ?? "").Trim(), hidden: true);
    }

    /// <summary>Every setting, each declared exactly once.</summary>
    public static IReadOnlyList<ThresholdSetting> All { get; } = Array.AsReadOnly(new ThresholdSetting[]
    {
        General.Enabled, General.TeleportMode, General.OreTransport, General.PortalPrefabs,
        General.ListUntaggedPortals, General.OnlyExploredPortals, General.LockedPlayerSettings,
        Hubs.ReturnToHub, Hubs.HubEditing, Hubs.MaxHubs,
        Access.AccessModesEnabled, Access.DefaultAccessMode,
        Picker.Sort, Picker.TagEditKey, Picker.ModeCycleKey, Picker.HighlightStonePortals,
        Map.UseGameMap, Map.HideUnexploredMap, Map.ShowMapLabels, Map.StartZoom, Map.ShowPortalPins, Map.SpreadClusteredPins, Map.PortalPinsKey,
        Fuel.FuelEnabled, Fuel.FuelItem, Fuel.FuelAmount,
        Jumps.QuickPortals, Jumps.QuickPortalRange, Jumps.QuickPortalSeconds, Jumps.ScreenOnlyWhenLoading, Jumps.QuickAreaLoading, Jumps.ArrivalProtectionSeconds,
        Tames.BringTames, Tames.TameRadius, Tames.MaxTames, Tames.BringCarts,
        SeaGates.Enabled, SeaGates.PillarRecipe, SeaGates.MinGateWidth, SeaGates.MaxGateWidth, SeaGates.MinWaterDepth, SeaGates.ProtectionSeconds, SeaGates.CrewWaitSeconds,
        Cheats.IgnoreTeleportRestrictions, Cheats.TeleportListedItems, Cheats.ListedItems,
        Internal.ImportedFrom,
    });

    /// <summary>The settings a server admin may lock on every client, per key:
    /// every Local setting that is not hidden.</summary>
    public static IReadOnlyCollection<string> LockableLocalIds { get; } = new HashSet<string>(
        All.Where(s => s.Scope == SettingScope.Local && !s.Hidden).Select(s => s.Id),
        StringComparer.Ordinal);

    /// <summary>The lockable names in a comma list, in registry order. Unknown names are
    /// dropped: a stale name cannot lock a setting this build does not know.</summary>
    public static IReadOnlyList<string> ParseLocked(string value)
    {
        // The text is normalised by NameList first, and empty pieces are then dropped again on
        // split. Matching is ordinal and case-sensitive: "b, x ,b" yields the set {b, x}, and "B"
        // would not match an id "b".
        var named = new HashSet<string>(NameList(value ?? "")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.Ordinal);
        // The result follows All's order, not the input's, and holds each id once. A known id that
        // is not lockable (server-scoped or hidden) is dropped just like an unknown name.
        return All.Where(s => LockableLocalIds.Contains(s.Id) && named.Contains(s.Id))
            .Select(s => s.Id).ToList();
    }

    /// <summary>A list of distinct names, trimmed.</summary>
    public static string NameList(string value)
        => SettingText.NameList(value);
}

/// <summary>Normalisers for free-text settings. Every one falls back to a valid value.</summary>
internal static class SettingText
{
    /// <summary>A list of distinct names, trimmed.</summary>
    public static string NameList(string value)
    {
        // Null becomes the empty list, with no exception.
        if (value == null) return "";
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var kept = new List<string>();
        // Split(',') keeps empty pieces between adjacent commas. They are filtered out below
        // rather than by a split option.
        foreach (var raw in value.Split(','))
        {
            var name = raw.Trim();
            // HashSet.Add returns false for a name already seen, so only the first occurrence is
            // kept, at its first position. For example, " A, B,,A ,C" becomes "A,B,C". Comparison
            // is ordinal, so "a" and "A" both survive.
            if (name.Length == 0 || !seen.Add(name)) continue;
            kept.Add(name);
        }
        // Rejoined with bare commas and no spaces, so the stored form is stable: normalising it
        // again gives the same string.
        return string.Join(",", kept);
    }

    /// <summary>A valid prefab name, else the fallback.</summary>
    internal static string ItemName(string value, string fallback)
    {
        // Null and surrounding spaces are removed before the check, so " Resin " is kept as
        // "Resin".
        var name = (value ?? "").Trim();
        return IsPrefabName(name) ? name : fallback;
    }

    /// <summary>The recipe as normalised Item:Amount pairs. An unknown-looking name, a missing,
    /// zero or negative amount makes the fallback stand in.</summary>
    internal static string Recipe(string value, string fallback)
    {
        // Any single bad pair rejects the whole value. Nothing partial is ever returned.
        var parts = new List<string>();
        foreach (var raw in (value ?? "").Split(','))
        {
            // Exactly one colon is required: "Stone" gives one part and "Stone:1:2" gives three,
            // and both return the fallback.
            var pair = raw.Split(':');
            if (pair.Length != 2) return fallback;
            var name = pair[0].Trim();
            // NumberStyles.None accepts digits only, with no sign, inner spaces or separators, so
            // "+5", "-1" and "1,000" fail. A number too large for int also fails to parse, and "0"
            // parses but fails amount < 1. The trim beforehand still allows spaces around the
            // colon.
            if (!IsPrefabName(name) ||
                !int.TryParse(pair[1].Trim(), System.Globalization.NumberStyles.None,
                              System.Globalization.CultureInfo.InvariantCulture, out var amount) ||
                amount < 1)
                return fallback;
            // The amount is written back from the parsed int with the invariant culture, so
            // leading zeros disappear ("007" becomes "7"), and the name keeps the trimmed
            // spelling.
            parts.Add(name + ":" + amount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        return parts.Count == 0 ? fallback : string.Join(",", parts);
    }

    /// <summary>
    /// An empty name is rejected outright. char.IsLetterOrDigit accepts Unicode letters and digits,
    /// not only ASCII, so a name like "Æsir" passes, while spaces, dots and colons fail.
    /// </summary>
    private static bool IsPrefabName(string name)
        => name.Length > 0 && name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '(' || c == ')');
}
