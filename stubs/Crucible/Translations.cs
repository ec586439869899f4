// Stand-in for the Crucible framework's translations (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using BepInEx;
using BepInEx.Logging;

namespace ZalraRia.Cyribex.Crucible
{
    public static class CyribexLanguages
    {
        public const string Fallback = "English";

        /// <summary>The languages products may ship, by name.</summary>
        public static IReadOnlyList<string> Supported { get; } = new[] { Fallback };

        /// <summary>The player's language; the host may change it.</summary>
        public static string Current { get; set; } = Fallback;
    }

    /// <summary>A product's shipped texts: one flat JSON object of key to text per language.</summary>
    public sealed record ProductTranslations(string TokenNamespace, IReadOnlyDictionary<string, string> LanguageToJson);

    /// <summary>A product's texts in the current language, reloaded when the language changes.</summary>
    public sealed class CyribexTranslations : IDisposable
    {
        private readonly BepInPlugin metadata;
        private readonly ProductTranslations translations;
        private readonly IReadOnlyDictionary<string, string> overrides;
        private readonly ManualLogSource log;
        private Dictionary<string, string> texts = new Dictionary<string, string>();
        private string language;
        private bool disposed;

        private CyribexTranslations(BepInPlugin metadata, ProductTranslations translations,
            IReadOnlyDictionary<string, string> overrides, ManualLogSource log)
        {
            this.metadata = metadata;
            this.translations = translations;
            this.overrides = overrides;
            this.log = log;
            Update();
        }

        /// <summary>Registers a product's texts; overrides, when given, replace single keys in every language.</summary>
        public static CyribexTranslations Register(BepInPlugin metadata, ProductTranslations translations,
            IReadOnlyDictionary<string, string> overrides, ManualLogSource log)
            => new CyribexTranslations(metadata, translations ?? throw new ArgumentNullException(nameof(translations)), overrides, log);

        /// <summary>The text for a key, or null when the current language has none.</summary>
        public string Text(string key)
        {
            string text;
            return !disposed && key != null && texts.TryGetValue(key, out text) ? text : null;
        }

        public string Format(string key, params object[] arguments)
        {
            string text = Text(key);
            if (text == null)
                return null;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, text, arguments);
            }
            catch (FormatException)
            {
                log?.LogWarning(metadata?.Name + ": the text " + key + " does not fit its arguments.");
                return text;
            }
        }

        /// <summary>Reloads the texts when the player's language changed.</summary>
        public void Update()
        {
            if (disposed || language == CyribexLanguages.Current)
                return;
            language = CyribexLanguages.Current;
            string json;
            if (!translations.LanguageToJson.TryGetValue(language, out json)
                && !translations.LanguageToJson.TryGetValue(CyribexLanguages.Fallback, out json))
                json = "{}";
            Dictionary<string, string> loaded;
            try
            {
                loaded = JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
            }
            catch (JsonException e)
            {
                log?.LogWarning(metadata?.Name + ": the " + language + " texts are not a flat JSON object: " + e.Message);
                loaded = new Dictionary<string, string>();
            }
            if (overrides != null)
                foreach (KeyValuePair<string, string> pair in overrides)
                    loaded[pair.Key] = pair.Value;
            texts = loaded;
            // Each text is also a word of the game's own lookups, under the product's token namespace.
            foreach (KeyValuePair<string, string> pair in loaded)
                global::Localization.instance.AddWord("cyribex_" + translations.TokenNamespace + "_" + pair.Key, pair.Value);
        }

        public void Dispose()
        {
            disposed = true;
            texts = new Dictionary<string, string>();
        }
    }
}
