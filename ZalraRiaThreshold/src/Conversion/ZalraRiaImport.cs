using System;
using System.Collections.Generic;
using ZalraRia.Threshold.Config;

namespace ZalraRia.Threshold.Conversion;

// One setting from an existing legacy config, with the exact text it holds.
public readonly struct SourceEntry
{
    public SourceEntry(string section, string key, string value)
    {
        Section = section;
        Key = key;
        Value = value;
    }

    public string Section { get; }
    public string Key { get; }
    public string Value { get; }
}

// Reads BepInEx's config language (comments, section headers, Key = value).
public static class SourceConfig
{
    /// <summary>
    /// Empty or null text gives an empty list. Lines are split on '\n' and trimmed, so a trailing
    /// '\r' from CRLF files is removed.
    /// </summary>
    public static IReadOnlyList<SourceEntry> Parse(string text)
    {
        var entries = new List<SourceEntry>();
        if (string.IsNullOrEmpty(text)) return entries;
        var section = "";
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            // Only '#' starts a comment. A '#' later in a line stays part of the value.
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
            if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
            {
                // Keys that appear before any section header get the empty section.
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            var split = line.IndexOf('=');
            // A line with no '=' or with an empty key (index 0) is skipped. The split is at the
            // first '=', so "A = b=c" gives the value "b=c".
            if (split <= 0) continue;
            // Repeated keys are all kept, in file order. Choosing between them is left to whoever
            // reads the list.
            entries.Add(new SourceEntry(section, line.Substring(0, split).Trim(), line.Substring(split + 1).Trim()));
        }
        return entries;
    }
}

// One value to write, and the legacy name it came from.
public sealed class ImportItem
{
    /// <summary>
    /// Source keeps the legacy name so each written value can be traced back to where it came from.
    /// </summary>
    internal ImportItem(ThresholdSetting setting, string value, string source)
    {
        Setting = setting;
        Value = value;
        Source = source;
    }

    public ThresholdSetting Setting { get; }
    public string Value { get; }
    public string Source { get; }
}

// A conversion computed from an existing config. Nothing is written here.
public sealed class ImportPlan
{
    internal ImportPlan(IReadOnlyList<ImportItem> items, IReadOnlyList<ImportNote> notes)
    {
        Items = items;
        Notes = notes;
    }

    public IReadOnlyList<ImportItem> Items { get; }
    public IReadOnlyList<ImportNote> Notes { get; }
}
