/*
 * Builds an ImportPlan from a Wayfare config's text. Only the "Teleport Mode" entry in the General
 * section is carried over, to Threshold's teleport mode setting, and the first entry wins if the
 * key repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;

namespace ZalraRia.Threshold.Conversion;

public static class WayfareImport
{
    public const string SourceGuid = "com.Wayfare";
    public const string SourceName = "Wayfare";
    public const string FileName = SourceGuid + ".cfg";
    public const string RegistrationId = "threshold." + SourceName;

    public static ImportPlan Plan(string text)
    {
        var entries = SourceConfig.Parse(text);
        var raw = entries
            .Where(entry => entry.Section == "General" && entry.Key == "Teleport Mode")
            .Select(entry => entry.Value).FirstOrDefault();
        var items = new List<ImportItem>();
        var notes = new List<ImportNote>();
        if (raw != null)
        {
            // Only an exact-case name of a defined TeleportMode is accepted. A number or an
            // unknown name adds an InvalidValue note instead, and a missing entry adds nothing.
            if (Enum.TryParse(raw, ignoreCase: false, out TeleportMode mode)
                && Enum.IsDefined(typeof(TeleportMode), mode) && !int.TryParse(raw, out _))
                items.Add(new ImportItem(ThresholdSettings.General.TeleportMode, mode.ToString(),
                    "General." + "Teleport Mode"));
            else notes.Add(ImportNote.InvalidValue);
        }
        return new ImportPlan(items, notes);
    }
}
