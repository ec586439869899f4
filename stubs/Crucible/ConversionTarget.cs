// Stand-in for the Crucible framework's conversion target (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>
    /// Writes converted values, keyed by "Section.Key", into the entries the framework bound in a
    /// configuration file: every value is checked before any is set, and the file is saved once.
    /// </summary>
    internal sealed class ConfigConversionTarget(ConfigFile file) : IValidatedConversionTarget
    {
        private readonly ConfigFile file = file ?? throw new ArgumentNullException(nameof(file));

        public void Validate(IReadOnlyDictionary<string, object> settings) => Convert(settings);

        /// <summary>Copies the file beside itself with a time stamp; returns the copy's path.</summary>
        public string Backup()
        {
            if (!File.Exists(file.ConfigFilePath))
                file.Save();
            string copy = file.ConfigFilePath + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".bak";
            File.Copy(file.ConfigFilePath, copy, false);
            return copy;
        }

        public void WriteAtomic(IReadOnlyDictionary<string, object> settings)
        {
            List<(ConfigEntryBase Entry, object Value)> changes = Convert(settings);
            List<(ConfigEntryBase Entry, object Value)> before = changes.Select(c => (c.Entry, c.Entry.BoxedValue)).ToList();
            bool save = file.SaveOnConfigSet;
            file.SaveOnConfigSet = false;
            try
            {
                foreach ((ConfigEntryBase entry, object value) in changes)
                    entry.BoxedValue = value;
                file.Save();
            }
            catch
            {
                foreach ((ConfigEntryBase entry, object value) in before)
                    entry.BoxedValue = value;
                throw;
            }
            finally
            {
                file.SaveOnConfigSet = save;
            }
        }

        /// <summary>Each value as its entry's type; throws on an unknown key or an unacceptable value.</summary>
        private List<(ConfigEntryBase Entry, object Value)> Convert(IReadOnlyDictionary<string, object> settings)
        {
            Dictionary<string, ConfigEntryBase> entries = Plugin.Services.Bindings.Of(file).ToDictionary(
                e => e.Definition.Section + "." + e.Definition.Key, StringComparer.Ordinal);
            List<(ConfigEntryBase, object)> result = new List<(ConfigEntryBase, object)>();
            foreach (KeyValuePair<string, object> pair in settings)
            {
                ConfigEntryBase entry;
                if (!entries.TryGetValue(pair.Key, out entry))
                    throw new ArgumentException("No setting " + pair.Key + " in " + file.ConfigFilePath + ".");
                object value = pair.Value;
                if (pair.Value is string text && entry.SettingType != typeof(string))
                {
                    try
                    {
                        value = TomlTypeConverter.ConvertToValue(text, entry.SettingType);
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                    {
                        throw new ArgumentException(pair.Key + " cannot read " + text + ".", e);
                    }
                }
                if (value == null || !entry.SettingType.IsInstanceOfType(value)
                    || (entry.Description.AcceptableValues != null && !entry.Description.AcceptableValues.IsValid(value)))
                    throw new ArgumentException(pair.Key + " cannot take the value " + pair.Value + ".");
                result.Add((entry, value));
            }
            return result;
        }
    }
}
