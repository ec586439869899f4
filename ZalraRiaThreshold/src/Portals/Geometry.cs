namespace ZalraRia.Threshold.Portals;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>A position in the world, x and z on the ground.</summary>
public readonly struct MapPoint : IEquatable<MapPoint>
{
    /// <summary>
    /// Y is stored and keyed but ignored by FlatDistance, so two points stacked vertically are zero
    /// apart.
    /// </summary>
    public MapPoint(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public float X { get; }

    public float Y { get; }

    public float Z { get; }

    /// <summary>False when any coordinate is NaN or an infinity.</summary>
    public bool IsFinite => !float.IsNaN(X) && !float.IsInfinity(X) && !float.IsNaN(Y) && !float.IsInfinity(Y) && !float.IsNaN(Z) && !float.IsInfinity(Z);

    /// <summary>The ground distance, measured on x and z only.</summary>
    public double FlatDistance(MapPoint other)
    {
        double x = X - other.X, z = Z - other.Z;
        return Math.Sqrt((x * x) + (z * z));
    }

    /// <summary>
    /// float.Equals treats NaN as equal to NaN and tells 0 from -0 only through the hash, so equal
    /// points always hash alike here.
    /// </summary>
    public bool Equals(MapPoint other) => X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

    public override bool Equals(object obj) => obj is MapPoint other && Equals(other);

    public override int GetHashCode() => (X, Y, Z).GetHashCode();

    public override string ToString() => '(' + X.ToString() + ", " + Y.ToString() + ", " + Z.ToString() + ')';
}

/// <summary>
/// Names a position by its whole coordinates joined by slashes.
/// Rounding means two portals whose positions are within half a unit of each other share a key.
/// </summary>
public static class PortalKey
{
    /// <summary>Whole coordinates of an ordinary position, x/y/z.</summary>
    public static string Of(MapPoint position)
    {
        // Casting NaN or an infinity to int gives an unspecified value, so such positions are
        // refused before rounding.
        if (!position.IsFinite)
        {
            throw new ArgumentException("Expected a finite position.", nameof(position));
        }

        // Banker's rounding: 2.5 and 1.5 both become 2, and -0.5 becomes 0, so 1.5/0/-0.5 keys as
        // "2/0/0".
        return Round(position.X) + '/' + Round(position.Y) + '/' + Round(position.Z);
    }

    /// <summary>
    /// Reads a comma separated list of keys. Every valid key is kept once, in the order given;
    /// blank, malformed and repeated entries are skipped.
    /// </summary>
    public static IReadOnlyList<string> ParseSet(string raw)
    {
        var set = new List<string>();
        if (string.IsNullOrEmpty(raw))
        {
            return set;
        }

        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Keys contain no commas, so splitting on commas cannot cut a valid key in two.
        foreach (string token in raw.Split(','))
        {
            string entry = token.Trim();
            if (IsKey(entry) && seen.Add(entry))
            {
                set.Add(entry);
            }
        }

        return set;
    }

    /// <summary>
    /// A null sequence formats as an empty string; invalid and repeated keys are dropped, keeping
    /// first occurrences in order.
    /// </summary>
    public static string FormatSet(IEnumerable<string> keys) => string.Join(",", (keys ?? Enumerable.Empty<string>()).Where(IsKey).Distinct(StringComparer.Ordinal));

    /// <summary>True for three whole numbers joined by slashes.</summary>
    public static bool IsKey(string entry)
    {
        if (string.IsNullOrEmpty(entry))
        {
            return false;
        }

        string[] parts = entry.Split('/');
        // Each part must parse as an int with an optional sign and no spaces, so "1/ 2/3" and
        // "1.5/2/3" are rejected.
        return parts.Length == 3 && parts.All(part => int.TryParse(part, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _));
    }

    private static string Round(float value) => ((int)Math.Round(value, MidpointRounding.ToEven)).ToString(CultureInfo.InvariantCulture);
}

/// <summary>
/// The version of a portal list, a number the host and the client compare instead of sending the
/// list again. It covers every field of every portal, in order.
/// </summary>
public static class PortalListVersion
{
    public static long Of(IReadOnlyList<PortalEntry> portals)
    {
        if (portals == null)
        {
            throw new ArgumentNullException(nameof(portals));
        }

        // The count goes in first, so lists that differ only by trailing portals hash differently.
        ListHash hash = ListHash.Start(portals.Count);
        foreach (PortalEntry portal in portals)
        {
            hash.Add(portal.Id.User);
            hash.Add(portal.Id.Id);
            Add(ref hash, portal.Prefab);
            Add(ref hash, portal.Tag);
            hash.Add(portal.Position);
            hash.Add((int)portal.Mode);
            hash.Add(portal.Owner);
            Add(ref hash, portal.HubName);
            hash.Add(portal.AllowsAllItems ? 1 : 0);
            // The field order here should follow every field WriteEntry sends, or a changed portal
            // can keep the same version.
            hash.Add(portal.Yaw);
        }

        return hash.Value;
    }

    private static void Add(ref ListHash hash, string text)
    {
        // The length prefixes each string, so "ab"+"c" and "a"+"bc" hash differently across
        // adjacent fields.
        hash.Add(text.Length);
        foreach (char c in text)
        {
            hash.Add((int)c);
        }
    }
}
