/*
 * Turns a PortalSelector config file's text into an ImportPlan of Threshold setting values and
 * notes, then turns that plan into values to write and a readable preview. Plan reads source
 * entries by section and key and maps each recognised entry to a setting, tagged with its source
 * key. It records notes for values it cannot carry over. Settings flattens the items by setting id
 * and adds this source to the import marker, and PreviewLines lists the notes followed by those
 * assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Conversion;

public static class PortalSelectorImport
{
    public const string FileName = "portalmaker.valheim.portalselector.cfg";
    public const string SourceGuid = "portalmaker.valheim.portalselector";
    public const string SourceName = "PortalSelector";
    public const string RegistrationId = "threshold." + SourceName;

    public static IReadOnlyDictionary<string, string> Settings(ImportPlan plan, string markerBefore)
    {
        if (plan == null) throw new ArgumentNullException(nameof(plan));
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        // An empty plan writes nothing, not even the import marker, so a file with nothing to
        // import is not recorded as imported.
        if (plan.Items.Count == 0) return values;
        // If two items target the same setting, the later item's value wins.
        foreach (var item in plan.Items)
            values[item.Setting.Id] = item.Value;
        values[ThresholdSettings.Internal.ImportedFrom.Id] =
            ImportMarker.Add(markerBefore, SourceName);
        return values;
    }

    public static IReadOnlyList<string> PreviewLines(
        ImportPlan plan, string markerBefore, Func<ImportNote, string> noteText)
    {
        if (noteText == null) throw new ArgumentNullException(nameof(noteText));
        return plan.Notes.Select(noteText)
            .Concat(Settings(plan, markerBefore).Select(
                item => "Set " + item.Key + " = " + item.Value))
            .ToList();
    }

    public static ImportPlan Plan(string configText)
    {
        var entries = SourceConfig.Parse(configText);
        var items = new List<ImportItem>();
        var notes = new List<ImportNote>();
        // Text that parses to no entries yields a plan with no items and no notes, not even
        // HubNotFound.
        if (entries.Count == 0)
            return new ImportPlan(items, notes);

        // When a section and key repeat, the first matching entry is used; null means the key is
        // absent.
        string Value(string section, string key)
            => entries.Where(e => e.Section == section && e.Key == key)
                      .Select(e => e.Value).FirstOrDefault();
        void Add(ThresholdSetting setting, string value, string source)
            => items.Add(new ImportItem(setting, value, source));

        var prefabs = Value("General", "PortalPrefabs");
        // The source's own default prefab list imports as empty text; any other list goes through
        // NameList.
        if (prefabs != null)
            Add(ThresholdSettings.General.PortalPrefabs,
                PrefabFilter.IsPortalSelectorDefault(prefabs)
                    ? "" : ThresholdSettings.NameList(prefabs), "General.PortalPrefabs");

        var returnToMain = Value("General", "ReturnToMain");
        if (returnToMain != null)
        {
            // Only an exact-case name of a defined value is accepted. Enum.TryParse also accepts
            // numbers such as "1" and undefined values, which are refused here and reported as
            // InvalidValue.
            if (Enum.TryParse(returnToMain, false, out ReturnToHubMode legacy)
                && Enum.IsDefined(typeof(ReturnToHubMode), legacy) && !int.TryParse(returnToMain, out _))
                Add(ThresholdSettings.Hubs.ReturnToHub, legacy.ToString(), "General.ReturnToMain");
            else notes.Add(ImportNote.InvalidValue);
        }

        var respect = Bool(Value("General", "RespectTeleportRestrictions"));
        if (respect.HasValue)
        {
            // The source setting is the inverse of the cheat: RespectTeleportRestrictions=false
            // becomes IgnoreTeleportRestrictions=true, and that case also adds a note.
            Add(ThresholdSettings.Cheats.IgnoreTeleportRestrictions,
                respect.Value ? "false" : "true",
                "General.RespectTeleportRestrictions");
            if (!respect.Value) notes.Add(ImportNote.CheatAppliesWhereAllowed);
        }

        var maps = new (string Key, ThresholdSetting<bool> Setting)[]
        {
            ("UseGameMap", ThresholdSettings.Map.UseGameMap),
            ("HideUnexploredMap", ThresholdSettings.Map.HideUnexploredMap),
            ("ShowMapLabels", ThresholdSettings.Map.ShowMapLabels)
        };
        foreach (var (key, setting) in maps)
        {
            var value = Bool(Value("Map", key));
            if (value.HasValue) Add(setting,
                value.Value ? "true" : "false",
                "Map." + key);
        }

        if (Value("UI", "Language") != null) notes.Add(ImportNote.LanguageNotImported);
        if (Value("UI", "UseGameFont") != null) notes.Add(ImportNote.FontNotImported);
        // Added for every source file that has entries, whatever those entries contain.
        notes.Add(ImportNote.HubNotFound);
        return new ImportPlan(items, notes);
    }

    /// <summary>
    /// Only "true" or "false" count, in any letter case. Any other text is treated as absent, and
    /// no note is added.
    /// </summary>
    private static bool? Bool(string value)
    {
        if (value == null) return null;
        if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
            return true;
        if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
            return false;
        return null;
    }

}
