namespace ZalraRia.Threshold.Picker;

using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Portals;

/// <summary>The portals the player has marked, by position key, in the order they were marked.</summary>
public sealed class FavouriteSet
{
    /// <summary>The key the favourites are stored under.</summary>
    public const string CharacterDataKey = "Threshold.favorites";

    /// <summary>Every valid key is kept once; anything else is skipped.</summary>
    public static FavouriteSet Parse(string raw) => new FavouriteSet(PortalKey.ParseSet(raw));

    private readonly List<string> order = new List<string>();

    private readonly HashSet<string> keys = new HashSet<string>(StringComparer.Ordinal);

    public FavouriteSet(IEnumerable<string> keys)
    {
        foreach (string key in keys ?? Array.Empty<string>())
        {
            if (PortalKey.IsKey(key) && this.keys.Add(key))
            {
                order.Add(key);
            }
        }
    }

    public int Count => order.Count;

    /// <summary>Counts every toggle.</summary>
    public int Version { get; private set; }

    public bool Contains(string key) => key != null && keys.Contains(key);

    /// <summary>Identified by position, so retagging a portal keeps it marked.</summary>
    public bool Toggle(string key)
    {
        if (!PortalKey.IsKey(key))
        {
            throw new ArgumentException("Expected a portal position key.", nameof(key));
        }

        // Version rises on every toggle, both adding and removing.
        Version++;
        if (keys.Remove(key))
        {
            // Removing keeps the order of the rest, so a re-marked key moves to the end.
            order.Remove(key);
            return false;
        }

        keys.Add(key);
        order.Add(key);
        return true;
    }

    /// <summary>The keys joined by commas.</summary>
    public string Format() => PortalKey.FormatSet(order);
}

/// <summary>Counts picker opens that failed in a row and disables the picker once the limit is reached.</summary>
public sealed class PickerFailures
{
    public const int Limit = 3;

    private int inRow;

    public bool Disabled => inRow >= Limit;

    /// <summary>Counts a failure; true only for the one that reaches the limit.</summary>
    public bool Failed()
    {
        if (Disabled)
        {
            // Once disabled, further failures report false, so the limit is announced once.
            return false;
        }

        inRow++;
        return Disabled;
    }

    /// <summary>A served open clears the count.</summary>
    public void Opened() => inRow = 0;

    /// <summary>Clears the count.</summary>
    public void Reset() => inRow = 0;
}

/// <summary>Holds one value to be acted on later.</summary>
public sealed class DeferredOpen<T> where T : class
{
    private T pending;

    public bool Pending => pending != null;

    public void Request(T value) => pending = value;

    /// <summary>Returns the pending value and forgets it.</summary>
    public T Take()
    {
        T value = pending;
        pending = null;
        return value;
    }

    public void Clear() => pending = null;
}
