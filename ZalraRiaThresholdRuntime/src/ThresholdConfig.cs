/*
 * Binds every Threshold setting to a BepInEx config file and serves each setting's effective value
 * at runtime. The constructor binds each setting with auto-save suspended, runs a schema migration
 * that moves unchanged old hotkey defaults, then saves once. Bind then registers the visible
 * non-local entries with blocked-option tracking and builds player locks over the lockable local
 * entries. Get and Shortcut resolve values through the locks, server authority or cheat rules
 * depending on scope. Tick forwards to the locks, and Shutdown disposes them, untracks every entry
 * and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;

namespace ZalraRia.Threshold.Runtime
{
    public sealed class ThresholdConfig
    {
        private const string Product = Plugin.Guid;
        private readonly ConfigFile file;
        /// <summary>
        /// Filled only by BindSetting; Dictionary.Add throws if the same setting is bound twice.
        /// </summary>
        private readonly Dictionary<ThresholdSetting, ConfigEntryBase> entries = new Dictionary<ThresholdSetting, ConfigEntryBase>();
        /// <summary>
        /// Stays null until Bind finishes, so Get and Shortcut return the raw entry value while it
        /// is null, including during migration and dependency checks run before then.
        /// </summary>
        private ThresholdPlayerLocks locks;

        private ThresholdConfig(ConfigFile file, CyribexLog log)
        {
            this.file = file;
            // Auto-save is turned off so each bind does not write the file separately; the finally
            // block restores the caller's flag even if binding or migration throws.
            bool save = file.SaveOnConfigSet;
            file.SaveOnConfigSet = false;
            try
            {
                foreach (ThresholdSetting setting in ThresholdSettings.All)
                    BindSetting(setting);

                // Declares schema version 1 with a single step from version 0 to 1, which runs
                // MigrateDefaults with the constructor's log.
                CyribexConfig.EnsureSchema(file, 1,
                    new MigrationStep[] { new MigrationStep(0, 1, () => MigrateDefaults(log)) });
            }
            finally
            {
                file.SaveOnConfigSet = save;
            }
            // One save after all binds and any migration have changed entries.
            file.Save();
        }

        public static ThresholdConfig Bind(ConfigFile file, CyribexLog log)
        {
            if (file == null)
                throw new ArgumentNullException("file");
            if (log == null)
                throw new ArgumentNullException("log");

            ThresholdConfig result = new ThresholdConfig(file, log);
            // Only non-local, non-hidden entries are tracked as blockable, under their mapped
            // scope.
            foreach (KeyValuePair<ThresholdSetting, ConfigEntryBase> pair in result.entries.Where(p =>
                p.Key.Scope != SettingScope.Local && !p.Key.Hidden))
                CyribexBlockedOptions.Track(Product, pair.Value, Map(pair.Key.Scope), true);

            // Keyed by setting Id with ordinal comparison; ToDictionary throws if two lockable
            // settings share an Id.
            Dictionary<string, ConfigEntryBase> lockable = result.entries
                .Where(p => ThresholdSettings.LockableLocalIds.Contains(p.Key.Id))
                .ToDictionary(p => p.Key.Id, p => p.Value, StringComparer.Ordinal);
            // The cast requires the locked-player-settings entry to have been bound as a plain
            // string entry, not a shortcut.
            result.locks = new ThresholdPlayerLocks(file,
                (ConfigEntry<string>)result.Entry(ThresholdSettings.General.LockedPlayerSettings),
                lockable, log);
            // Counts come from ThresholdSettings.All rather than the bound entries; per-scope
            // counts leave out hidden settings, which are counted once on their own.
            log.Verbose("Configuration bound: " + Count(SettingScope.Local) + " Local, " +
                Count(SettingScope.ServerAuthoritative) + " ServerAuthoritative, " +
                Count(SettingScope.Cheat) + " Cheat, " +
                ThresholdSettings.All.Count(s => s.Hidden) + " hidden.");
            return result;
        }

        private void MigrateDefaults(CyribexLog log)
        {
            List<string> moved = new List<string>();
            foreach (KeyValuePair<ThresholdSetting<string>, string> migration in
                ThresholdDefaultsMigration.Changes)
            {
                // Each migrated setting is a hotkey, so its entry is bound as a KeyboardShortcut
                // even though the setting is typed as string.
                ConfigEntry<KeyboardShortcut> entry = (ConfigEntry<KeyboardShortcut>)entries[migration.Key];
                string current = entry.Value.Serialize();
                // A null result leaves the entry untouched, which is how customized values are
                // kept; only replaced ids end up in the log line.
                string replacement = ThresholdDefaultsMigration.Migrate(migration.Key, current);
                if (replacement == null)
                    continue;

                entry.Value = KeyboardShortcut.Deserialize(replacement);
                moved.Add(migration.Key.Id);
            }

            if (moved.Count > 0)
            {
                log.Info("Moved unchanged old input defaults to the new defaults: " +
                    string.Join(", ", moved) + ". Customized values were kept.");
            }
        }

        /// <summary>
        /// Any SettingScope value other than the three handled here throws ArgumentException.
        /// </summary>
        public static ConfigScope Map(SettingScope scope)
        {
            switch (scope)
            {
                case SettingScope.Local:
                    return ConfigScope.Local;
                case SettingScope.ServerAuthoritative:
                    return ConfigScope.ServerAuthoritative;
                case SettingScope.Cheat:
                    return ConfigScope.Cheat;
                default:
                    throw new ArgumentException("Unknown scope.", "scope");
            }
        }

        public ConfigEntryBase Entry(ThresholdSetting setting)
        {
            // A null setting throws ArgumentNullException; a setting that was never bound throws
            // ArgumentException.
            if (!entries.TryGetValue(setting ?? throw new ArgumentNullException("setting"), out var result))
                throw new ArgumentException("Not a Threshold setting.", "setting");
            return result;
        }

        public T Get<T>(ThresholdSetting<T> setting)
        {
            // Hotkeys are stored as KeyboardShortcut entries, so the ConfigEntry<T> cast below
            // would fail for them.
            if (setting.IsShortcut)
                throw new ArgumentException(setting.Id + " is a hotkey; use Shortcut.", "setting");

            ConfigEntry<T> entry = (ConfigEntry<T>)Entry(setting);
            switch (setting.Scope)
            {
                // Values outside the known scopes are read the same way as Local: the
                // lock-adjusted value when locks exist, then normalized.
                case SettingScope.Local:
                default:
                    return setting.Normalize(locks != null ? locks.Effective(entry, entry.Value) : entry.Value);
                case SettingScope.ServerAuthoritative:
                    // Server-authoritative values fall back to the setting's Default when
                    // authority supplies no value, then are normalized.
                    return setting.Normalize(CyribexConfig.Effective(entry, Product,
                        ConfigScope.ServerAuthoritative, setting.Default, true));
                case SettingScope.Cheat:
                    // Cheat values are not normalized here; ThresholdCheats decides from the
                    // setting, the local value and whether the server locks cheats.
                    return ThresholdCheats.Effective(setting, CheatLocked(), entry.Value);
            }
        }

        public KeyboardShortcut Shortcut(ThresholdSetting<string> hotkey)
        {
            if (hotkey == null || !hotkey.IsShortcut)
                throw new ArgumentException("Expected a Threshold hotkey.", "hotkey");
            ConfigEntry<KeyboardShortcut> entry = (ConfigEntry<KeyboardShortcut>)Entry(hotkey);
            // Hotkeys skip normalization and only pass through the player locks.
            return locks == null ? entry.Value : locks.Effective(entry, entry.Value);
        }

        public bool IgnoreTeleportRestrictions{get{return Get(ThresholdSettings.Cheats.IgnoreTeleportRestrictions);}}
        public bool TryUseCheat(ThresholdSetting cheat, string label = null)
        {
            if (cheat == null || cheat.Scope != SettingScope.Cheat)
                throw new ArgumentException("Expected a Threshold cheat.", "cheat");
            // Only cheat-scoped settings are accepted; the optional label is passed through
            // unchanged.
            return CyribexBlockedOptions.TryUse(Product, cheat.Id, ConfigScope.Cheat, label, true);
        }

        public void Tick()
        {
            if (locks != null)
                locks.Tick();
        }

        public void Shutdown()
        {
            if (locks != null)
                locks.Dispose();
            // Cleared so later Get and Shortcut calls read raw entry values instead of a disposed
            // lock object.
            locks = null;
            foreach (ConfigEntryBase entry in entries.Values)
                CyribexBlockedOptions.Untrack(entry);
            // After this, Entry, Get and Shortcut throw for every setting until a new instance is
            // bound.
            entries.Clear();
        }

        private static bool CheatLocked()
        {
            CyribexScopeDecision decision =
                CyribexAuthority.Decide(Product, ConfigScope.Cheat, true);
            // Cheats count as locked only when the decision's source is ServerLocked; other
            // sources leave the local cheat value in play.
            return decision.Source == ConfigValueSource.ServerLocked;
        }

        private void BindSetting(ThresholdSetting setting)
        {
            ConfigEntryBase entry;
            switch (setting)
            {
                // This guarded case must stay ahead of the plain string case, or hotkeys would be
                // bound as string entries and the KeyboardShortcut casts elsewhere would fail.
                case ThresholdSetting<string> value when value.IsShortcut:
                    entry = CyribexConfig.Bind(file, value.Section, value.Key,
                        KeyboardShortcut.Deserialize(value.Default), value.Description, ConfigScope.Local, null);
                    break;
                case ThresholdSetting<bool> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<int> value:
                    // Minimum and Maximum are cast to the setting's own type to build the range
                    // that BepInEx enforces.
                    entry = Bind(value, new AcceptableValueRange<int>((int)value.Minimum, (int)value.Maximum));
                    break;
                case ThresholdSetting<float> value:
                    entry = Bind(value, new AcceptableValueRange<float>((float)value.Minimum, (float)value.Maximum));
                    break;
                case ThresholdSetting<string> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<ReturnToHubMode> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<HubEditing> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<SortOrder> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<TeleportMode> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<OreTransportMode> value:
                    entry = Bind(value, null);
                    break;
                case ThresholdSetting<AccessMode> value:
                    entry = Bind(value, null);
                    break;
                default:
                    // A setting whose value type has no case here stops construction, so every new
                    // value type needs its own case.
                    throw new NotSupportedException(setting.Id + ": unsupported value type " +
                        setting.ValueType.Name + ".");
            }
            entries.Add(setting, entry);
        }

        private ConfigDescription Describe(ThresholdSetting setting, AcceptableValueBase acceptable,
            string text = null)
        {
            ConfigDependency dependency = null;
            // Reference comparison picks settings that only make sense when a toggle is on; the
            // dependency reads that toggle through Get each time it is evaluated.
            if (setting == ThresholdSettings.Fuel.FuelItem || setting == ThresholdSettings.Fuel.FuelAmount)
            {
                dependency = new ConfigDependency(
                    () => Get(ThresholdSettings.Fuel.FuelEnabled),
                    () => "Requires " + ThresholdSettings.Fuel.FuelEnabled.Section + ": " +
                        ThresholdSettings.Fuel.FuelEnabled.Key + ".");
            }
            else if (setting == ThresholdSettings.Tames.TameRadius ||
                setting == ThresholdSettings.Tames.MaxTames)
            {
                dependency = new ConfigDependency(
                    () => Get(ThresholdSettings.Tames.BringTames),
                    () => "Requires " + ThresholdSettings.Tames.BringTames.Section + ": " +
                        ThresholdSettings.Tames.BringTames.Key + ".");
            }
            else if (setting == ThresholdSettings.Access.DefaultAccessMode)
            {
                dependency = new ConfigDependency(
                    () => Get(ThresholdSettings.Access.AccessModesEnabled),
                    () => "Requires " + ThresholdSettings.Access.AccessModesEnabled.Section + ": " +
                        ThresholdSettings.Access.AccessModesEnabled.Key + ".");
            }
            else if (setting == ThresholdSettings.Jumps.QuickPortalRange ||
                setting == ThresholdSettings.Jumps.QuickPortalSeconds)
            {
                dependency = new ConfigDependency(
                    () => Get(ThresholdSettings.Jumps.QuickPortals),
                    () => "Requires " + ThresholdSettings.Jumps.QuickPortals.Section + ": " +
                        ThresholdSettings.Jumps.QuickPortals.Key + ".");
            }
            // Without a dependency an empty tag array is passed; the text parameter overrides the
            // setting's own description when given.
            return new ConfigDescription(text ?? setting.Description, acceptable,
                dependency == null ? new object[0] : new object[] { dependency });
        }

        private ConfigEntry<T> Bind<T>(ThresholdSetting<T> setting, AcceptableValueBase acceptable)
        {
            // Cheats are bound with the setting's Safe value rather than Default and without
            // Describe, so they never get a dependency tag.
            if (setting.Scope == SettingScope.Cheat)
                return CyribexConfig.BindCheat(file, setting.Section, setting.Key, setting.Safe,
                    setting.Description, acceptable);
            // Hidden settings likewise skip Describe and keep their mapped scope.
            if (setting.Hidden)
                return CyribexConfig.BindHidden(file, setting.Section, setting.Key, setting.Default,
                    setting.Description, Map(setting.Scope), acceptable);
            return CyribexConfig.Bind(file, setting.Section, setting.Key, setting.Default,
                Describe(setting, acceptable), Map(setting.Scope));
        }

        private static int Count(SettingScope scope)
        {
            // Hidden settings are excluded from every scope count.
            return ThresholdSettings.All.Count(s => s.Scope == scope && !s.Hidden);
        }
    }
}
