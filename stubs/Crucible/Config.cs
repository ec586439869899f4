// Stand-in for the Crucible framework's configuration binding (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>One step of a product's configuration schema.</summary>
    public sealed record MigrationStep(int From, int To, Action Run);

    /// <summary>A condition an option depends on, carried as a tag of its description.</summary>
    public sealed record ConfigDependency(Func<bool> Condition, Func<string> Text);

    /// <summary>The scope of each bound entry, and the values the server synchronised.</summary>
    internal sealed class ConfigBindings
    {
        private readonly Dictionary<ConfigEntryBase, ConfigScope> scopes = new Dictionary<ConfigEntryBase, ConfigScope>();
        private readonly Dictionary<ConfigEntryBase, object> synchronised = new Dictionary<ConfigEntryBase, object>();

        internal void Add(ConfigEntryBase entry, ConfigScope scope) => scopes[entry] = scope;

        internal ConfigScope ScopeOf(ConfigEntryBase entry)
        {
            ConfigScope scope;
            return scopes.TryGetValue(entry, out scope) ? scope : ConfigScope.Local;
        }

        /// <summary>The entries bound through the framework in one file.</summary>
        internal IEnumerable<ConfigEntryBase> Of(ConfigFile file) => scopes.Keys.Where(e => e.ConfigFile == file);

        internal void Synchronise(ConfigEntryBase entry, object value) => synchronised[entry] = value;

        internal bool TryServerValue(ConfigEntryBase entry, out object value) => synchronised.TryGetValue(entry, out value);
    }

    public static class CyribexConfig
    {
        /// <summary>
        /// Runs the steps from the file's stored schema up to the given one, then stores it. The
        /// schema is kept in the file itself.
        /// </summary>
        public static void EnsureSchema(ConfigFile file, int schema, MigrationStep[] steps)
        {
            ConfigEntry<int> stored = file.Bind("Crucible", "Schema", 0,
                new ConfigDescription("Configuration schema; managed by Crucible, do not edit."));
            Plugin.Services.Bindings.Add(stored, ConfigScope.Local);
            while (stored.Value < schema)
            {
                MigrationStep step = steps.FirstOrDefault(s => s.From == stored.Value);
                if (step == null || step.To <= step.From)
                    break;
                step.Run();
                stored.Value = step.To;
            }
            stored.Value = Math.Max(stored.Value, schema);
        }

        public static ConfigEntry<T> Bind<T>(ConfigFile file, string section, string key, T defaultValue,
            ConfigDescription description, ConfigScope scope)
            => Bound(file.Bind(section, key, defaultValue, description), scope);

        public static ConfigEntry<T> Bind<T>(ConfigFile file, string section, string key, T defaultValue,
            string description, ConfigScope scope, AcceptableValueBase acceptable)
            => Bind(file, section, key, defaultValue, new ConfigDescription(description, acceptable), scope);

        /// <summary>A cheat, bound with its safe value as the default.</summary>
        public static ConfigEntry<T> BindCheat<T>(ConfigFile file, string section, string key, T safe,
            string description, AcceptableValueBase acceptable)
            => Bind(file, section, key, safe, description, ConfigScope.Cheat, acceptable);

        /// <summary>An entry kept in the file but shown in no settings screen (this stand-in has none).</summary>
        public static ConfigEntry<T> BindHidden<T>(ConfigFile file, string section, string key, T defaultValue,
            string description, ConfigScope scope, AcceptableValueBase acceptable = null)
            => Bound(file.Bind(section, key, defaultValue, new ConfigDescription(description, acceptable)), scope);

        private static ConfigEntry<T> Bound<T>(ConfigEntry<T> entry, ConfigScope scope)
        {
            Plugin.Services.Bindings.Add(entry, scope);
            return entry;
        }

        /// <summary>
        /// The value that applies now: the local one where this process authors the scope, the
        /// server's synchronised one where the server does (the fallback until it arrives), and the
        /// fallback when the product is required but off.
        /// </summary>
        public static T Effective<T>(ConfigEntry<T> entry, string product, ConfigScope scope, T fallback,
            bool requireProduct = false)
        {
            object server;
            switch (CyribexAuthority.Decide(product, scope, requireProduct).Source)
            {
                case ConfigValueSource.Local:
                    return entry.Value;
                case ConfigValueSource.Server:
                case ConfigValueSource.ServerLocked:
                    return Plugin.Services.Bindings.TryServerValue(entry, out server) ? (T)server : fallback;
                default:
                    return fallback;
            }
        }

        /// <summary>What the server's synchronisation delivers for an entry (the host plays it for a client).</summary>
        public static void Synchronise(ConfigEntryBase entry, object value) => Plugin.Services.Bindings.Synchronise(entry, value);

        public static ConfigAmendment Amend<T>(ConfigEntry<T> entry, string product, ConfigScope scope, T value)
            => MeadworksConfig.Amend(entry, value, product);
    }

    /// <summary>The outcome of a change asked of a setting.</summary>
    public sealed record ConfigAmendment(bool Applied, string Source, string Reason);

    public static class MeadworksConfig
    {
        /// <summary>
        /// Sets an entry when this process authors its scope and the option is not blocked;
        /// otherwise leaves it and says why. The source names who asked.
        /// </summary>
        public static ConfigAmendment Amend(ConfigEntryBase entry, object value, string source)
        {
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));
            if (Plugin.Services.Blocked.IsBlocked(entry))
                return new ConfigAmendment(false, source, "The option is blocked.");
            if (CyribexAuthority.Decide(null, Plugin.Services.Bindings.ScopeOf(entry), false).Source != ConfigValueSource.Local)
                return new ConfigAmendment(false, source, "The server owns this option.");
            entry.BoxedValue = value;
            return new ConfigAmendment(true, source, "");
        }
    }
}
