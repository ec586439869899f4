/*
 * Keeps import sources as ';'-separated text. Parse trims the entries, drops empty ones and
 * removes exact duplicates, and Add and Contains both go through Parse.
 */
using System;
using System.Linq;

namespace ZalraRia.Threshold.Conversion;

/// <summary>A semicolon-separated list of the sources settings were imported from.</summary>
public static class ImportMarker
{
    public static System.Collections.Generic.IReadOnlyList<string> Parse(string value)
        => (value ?? "").Split(';')
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Adding a source that is already present leaves the list unchanged; " A; B" plus "A" gives
    /// "A;B".
    /// </summary>
    public static string Add(string value, string source)
        => string.Join(";", Parse(value).Concat(new[] { source.Trim() })
            .Distinct(StringComparer.Ordinal));

    public static bool Contains(string value, string source)
        => Parse(value).Contains(source.Trim(), StringComparer.Ordinal);
}
