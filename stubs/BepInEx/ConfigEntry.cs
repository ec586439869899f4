// Stand-in for the BepInEx loader's config entries (BepInEx.Configuration): only the members this plug-in calls.
using System;
using System.Collections.Generic;

namespace BepInEx.Configuration
{
    /// <summary>One bound setting, seen without its value type.</summary>
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = configDescription ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        /// <summary>Sets the value from its file text; text that does not convert leaves the value as it is.</summary>
        public void SetSerializedValue(string value)
        {
            object converted;
            try
            {
                converted = TomlTypeConverter.ConvertToValue(value, SettingType);
            }
            catch (Exception)
            {
                // Text that does not convert is dropped silently here; BepInEx also keeps the old
                // value but logs a warning.
                return;
            }
            BoxedValue = converted;
        }
    }

    /// <summary>One bound setting of type T; setting a new value clamps it, raises SettingChanged and saves.</summary>
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            AcceptableValueBase acceptable = Description.AcceptableValues;
            if (acceptable != null && !typeof(T).IsAssignableFrom(acceptable.ValueType))
                throw new ArgumentException(definition + ": acceptable values are of type " + acceptable.ValueType.Name + ".");
            value = Clamp(defaultValue);
        }

        public T Value
        {
            get => value;
            set
            {
                T clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(this.value, clamped))
                    return;
                this.value = clamped;
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private T Clamp(T candidate)
        {
            AcceptableValueBase acceptable = Description.AcceptableValues;
            return acceptable == null ? candidate : (T)acceptable.Clamp(candidate);
        }
    }

    /// <summary>A setting's section and key.</summary>
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key)
        {
            // Surrounding whitespace is trimmed here, whereas BepInEx throws ArgumentException for
            // names with leading or trailing whitespace or reserved characters.
            Section = (section ?? throw new ArgumentNullException(nameof(section))).Trim();
            Key = (key ?? throw new ArgumentNullException(nameof(key))).Trim();
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) =>
            other != null && Section == other.Section && Key == other.Key;

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    /// <summary>A setting's description text, the values it accepts, and free tags for other code.</summary>
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? throw new ArgumentNullException(nameof(description));
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }
}
