// Stand-in for the BepInEx loader's ConfigFile (BepInEx.Configuration): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// The settings of one plug-in, kept in a text file of "[Section]" headers and "Key = value"
    /// lines. Values read from the file wait as orphans until an entry with their key is bound,
    /// and orphans are written back on save so nothing is lost.
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
                Reload();
            else if (saveOnInit)
                Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>The entry bound under a section and key; KeyNotFoundException when there is none.</summary>
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        /// <summary>Whether setting an entry's value writes the file at once.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Raised after any bound entry's value changed.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            ConfigEntryBase existing;
            if (entries.TryGetValue(definition, out existing))
                return existing as ConfigEntry<T> ?? throw new InvalidOperationException(
                    definition + " is already bound as " + existing.SettingType.Name + ".");

            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            string stored;
            if (orphans.TryGetValue(definition, out stored))
            {
                entry.SetSerializedValue(stored);
                orphans.Remove(definition);
            }
            entries.Add(definition, entry);
            if (SaveOnConfigSet)
                Save();
            return entry;
        }

        /// <summary>Reads the file again: bound entries take its values, other keys are kept as orphans.</summary>
        public void Reload()
        {
            string[] lines = File.ReadAllLines(ConfigFilePath);
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            try
            {
                orphans.Clear();
                Read(lines);
            }
            finally
            {
                SaveOnConfigSet = save;
            }
        }

        private void Read(string[] lines)
        {
            string section = "";
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;
                ConfigDefinition definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                string value = line.Substring(equals + 1).Trim();
                ConfigEntryBase entry;
                if (entries.TryGetValue(definition, out entry))
                    entry.SetSerializedValue(value);
                else
                    orphans[definition] = value;
            }
        }

        /// <summary>Writes every bound entry, with its description, and every orphan, grouped by section.</summary>
        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (owner != null)
                text.AppendLine("## Settings of " + owner.Name + " " + owner.Version + " (" + owner.GUID + ")").AppendLine();

            var lines = entries.Values.Select(e => (e.Definition, Text: Describe(e) + e.Definition.Key + " = " + e.GetSerializedValue()))
                .Concat(orphans.Select(o => (Definition: o.Key, Text: o.Key.Key + " = " + o.Value)));
            foreach (var section in lines.GroupBy(l => l.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (var line in section.OrderBy(l => l.Definition.Key, StringComparer.Ordinal))
                    text.AppendLine(line.Text).AppendLine();
            }

            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private static string Describe(ConfigEntryBase entry)
        {
            StringBuilder text = new StringBuilder();
            string description = entry.Description?.Description;
            if (!string.IsNullOrEmpty(description))
                foreach (string line in description.Split('\n'))
                    text.AppendLine("## " + line.TrimEnd('\r'));
            text.AppendLine("# Setting type: " + entry.SettingType.Name);
            text.AppendLine("# Default value: " + TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType));
            string acceptable = entry.Description?.AcceptableValues?.ToDescriptionString();
            if (acceptable != null)
                text.AppendLine(acceptable);
            return text.ToString();
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            // An entry taking its stored value while Bind creates it is not a change yet.
            ConfigEntryBase bound;
            if (!entries.TryGetValue(entry.Definition, out bound) || bound != entry)
                return;
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet)
                Save();
        }
    }

    /// <summary>Which entry changed.</summary>
    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }
}
