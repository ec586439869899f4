using System;
using System.Collections.Generic;

namespace ZalraRia.Threshold.Config;

/// <summary>One catalogued setting.</summary>
public abstract class ThresholdSetting
{
    private static readonly IReadOnlyList<string> NoChoices = Array.Empty<string>();

    /// <summary>Hidden settings are not shown in the settings list.</summary>
    public bool Hidden { get; }

    /// <summary>A hotkey is the player's own on every session; it is always a Local
    /// setting.</summary>
    public bool IsShortcut { get; }

    private protected ThresholdSetting(string section, string key, SettingScope scope,
        string description, IReadOnlyList<string> choices, bool hidden,
        bool shortcut)
    {
        // Strict: surrounding whitespace would write a section or key that cannot
        // be read back as the same setting, so ban it rather than trim it.
        if (string.IsNullOrWhiteSpace(section) || section.Trim() != section)
            throw new ArgumentException("Expected a trimmed section name.",
                nameof(section));
        if (string.IsNullOrWhiteSpace(key) || key.Trim() != key)
            throw new ArgumentException("Expected a trimmed key.", nameof(key));
        if (!Enum.IsDefined(typeof(SettingScope), scope))
            throw new ArgumentException("Unknown scope.", nameof(scope));
        if (string.IsNullOrWhiteSpace(description))
            throw new ArgumentException("Expected a description.", nameof(description));
        // Cheats may never be hidden, and hotkeys must be Local; both break construction instead
        // of being corrected.
        if (hidden && scope == SettingScope.Cheat)
            throw new ArgumentException($"{section}.{key}: a cheat cannot be hidden; " +
                "cheats stay visible for review.", nameof(hidden));
        if (shortcut && scope != SettingScope.Local)
            throw new ArgumentException($"{section}.{key}: a hotkey is each player's " +
                "own.", nameof(shortcut));
        Section = section;
        Key = key;
        Scope = scope;
        Description = description;
        Choices = choices ?? NoChoices;
        Hidden = hidden;
        IsShortcut = shortcut;
    }

    public string Section { get; }
    public string Key { get; }

    /// <summary>Section.Key, the one identifier everywhere.</summary>
    public string Id => Section + "." + Key;
    public SettingScope Scope { get; }
    public string Description { get; }
    public IReadOnlyList<string> Choices { get; }
    public abstract Type ValueType { get; }
    public abstract object DefaultValue { get; }

    /// <summary>The value a locked cheat must have, or null for settings that are
    /// not cheats.</summary>
    public abstract object SafeValue { get; }
    public abstract object Minimum { get; }
    public abstract object Maximum { get; }
    public abstract object NormalizeBoxed(object value);

    public override string ToString() => Id + " (" + Scope + (Hidden ? ", hidden" : "") + ")";

    // Static helpers keep definitions compact.
    public static ThresholdSetting<bool> Toggle(string section, string key, bool defaultValue,
        SettingScope scope, string description, bool? safe = null, bool hidden = false)
        => new ThresholdSetting<bool>(section, key, scope, description, defaultValue, safe,
            null, v => v, hidden: hidden);

    public static ThresholdSetting<int> Integer(string section, string key, int defaultValue,
        int min, int max, SettingScope scope, string description)
    {
        // A reversed range is refused; equal bounds are allowed and pin the value.
        if (min > max) throw new ArgumentException("Minimum above maximum.", nameof(min));
        return new ThresholdSetting<int>(section, key, scope, description, defaultValue,
            null, (min, max), v => Math.Min(max, Math.Max(min, v)));
    }

    public static ThresholdSetting<float> Number(string section, string key, float defaultValue,
        float min, float max, SettingScope scope, string description)
    {
        // min <= max is false for NaN, and it is false for reversed ranges: both are
        // refused, so a NaN range cannot reach Math.Min/Max below, where NaN would
        // propagate to min instead of clamping.
        if (!(min <= max) || float.IsInfinity(min) || float.IsInfinity(max))
            throw new ArgumentException("Expected a finite range.", nameof(min));
        // NaN or infinite values become the default instead of a bound; finite values clamp, so
        // with range 0 to 10, 12 gives 10.
        return new ThresholdSetting<float>(section, key, scope, description, defaultValue,
            null, (min, max), v => float.IsNaN(v) || float.IsInfinity(v)
                ? defaultValue : Math.Min(max, Math.Max(min, v)));
    }

    public static ThresholdSetting<TEnum> Choice<TEnum>(string section, string key,
        TEnum defaultValue, SettingScope scope, string description) where TEnum : struct, Enum
        => new ThresholdSetting<TEnum>(section, key, scope, description, defaultValue, null,
            null, v => Enum.IsDefined(typeof(TEnum), v) ? v : defaultValue,
            Enum.GetNames(typeof(TEnum)));

    public static ThresholdSetting<string> Text(string section, string key, string defaultValue,
        SettingScope scope, string description, Func<string, string> normalize,
        bool hidden = false)
    {
        if (normalize == null) throw new ArgumentNullException(nameof(normalize));
        return new ThresholdSetting<string>(section, key, scope, description, defaultValue,
            null, null, normalize, hidden: hidden);
    }

    /// <summary>A hotkey: the player's own Local setting on every session.</summary>
    public static ThresholdSetting<string> Hotkey(string section, string key,
        string defaultValue, string description)
        => new ThresholdSetting<string>(section, key, SettingScope.Local, description,
            defaultValue, null, null, v => (v ?? "").Trim(), shortcut: true);
}

/// <summary>A setting whose value has a type.</summary>
public sealed class ThresholdSetting<T> : ThresholdSetting
{
    private readonly Func<T, T> normalize;
    private readonly bool hasSafe;
    private readonly (T Min, T Max)? range;

    internal ThresholdSetting(string section, string key, SettingScope scope,
        string description, T defaultValue, object safe, (T Min, T Max)? range,
        Func<T, T> normalize, IReadOnlyList<string> choices = null, bool hidden = false,
        bool shortcut = false)
        : base(section, key, scope, description, choices, hidden, shortcut)
    {
        this.normalize = normalize ?? throw new ArgumentNullException(nameof(normalize));
        this.range = range;
        // The default is the product's own promise: it goes through the same rule
        // as any value, so no definition can ship an out-of-rule default.
        if (!EqualityComparer<T>.Default.Equals(normalize(defaultValue), defaultValue))
            throw new ArgumentException($"{Id}: the default is outside its own rule.",
                nameof(defaultValue));
        Default = defaultValue;
        if (scope == SettingScope.Cheat)
        {
            // A cheat must have a safe value equal to its default, so a fresh install starts with
            // the cheat at its safe value.
            if (safe == null) throw new ArgumentException(
                Id + ": a cheat needs a safe value.", nameof(safe));
            if (!EqualityComparer<T>.Default.Equals(defaultValue, (T)safe))
                throw new ArgumentException(
                    Id + ": a cheat must default to its safe value.", nameof(defaultValue));
            Safe = (T)safe;
            hasSafe = true;
        }
        else
        {
            if (safe != null) throw new ArgumentException(
                Id + ": only cheats have a safe value.", nameof(safe));
            // Non-cheats keep Safe equal to Default, yet SafeValue still reports null for them.
            Safe = defaultValue;
        }
    }

    public T Default { get; }

    /// <summary>The cheat's safe value, or the default for settings with no cheat
    /// meaning.</summary>
    public T Safe { get; }

    public T Normalize(T value) => normalize(value);

    public override Type ValueType => typeof(T);
    public override object DefaultValue => Default;
    public override object SafeValue => hasSafe ? (object)Safe : null;
    public override object Minimum => range.HasValue ? range.Value.Min : null;
    public override object Maximum => range.HasValue ? range.Value.Max : null;
    /// <summary>
    /// Values of the wrong type, including null, fall back to the default instead of throwing.
    /// </summary>
    public override object NormalizeBoxed(object value) => value is T typed ? Normalize(typed) : Default;
}
