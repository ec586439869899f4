// Stand-in for the Crucible framework's blocked options (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>
    /// Options a product hands to the framework: each is blocked from local use while its scope's
    /// value does not come from this process.
    /// </summary>
    internal sealed class BlockedOptionsRegistry
    {
        private sealed record Tracked(string Product, ConfigScope Scope, bool RequireProduct);

        private readonly Dictionary<ConfigEntryBase, Tracked> tracked = new Dictionary<ConfigEntryBase, Tracked>();

        internal void Track(string product, ConfigEntryBase entry, ConfigScope scope, bool requireProduct)
            => tracked[entry] = new Tracked(product, scope, requireProduct);

        internal void Untrack(ConfigEntryBase entry) => tracked.Remove(entry);

        internal bool IsBlocked(ConfigEntryBase entry)
        {
            Tracked option;
            return tracked.TryGetValue(entry, out option) && Blocks(option.Product, option.Scope, option.RequireProduct);
        }

        /// <summary>Whether a tracked option with this Section.Key id is blocked, or its scope would block it.</summary>
        internal bool IsBlocked(string product, string settingId, ConfigScope scope, bool requireProduct)
        {
            ConfigEntryBase entry = tracked.Keys.FirstOrDefault(e =>
                e.Definition.Section + "." + e.Definition.Key == settingId && tracked[e].Product == product);
            return entry != null ? IsBlocked(entry) : Blocks(product, scope, requireProduct);
        }

        private static bool Blocks(string product, ConfigScope scope, bool requireProduct)
            => CyribexAuthority.Decide(product, scope, requireProduct).Source != ConfigValueSource.Local;
    }

    public static class CyribexBlockedOptions
    {
        public static void Track(string product, ConfigEntryBase entry, ConfigScope scope, bool requireProduct)
            => Plugin.Services.Blocked.Track(product, entry, scope, requireProduct);

        public static void Untrack(ConfigEntryBase entry) => Plugin.Services.Blocked.Untrack(entry);

        /// <summary>
        /// Whether the option may be used now. The label names it in the framework's own refusal
        /// notice, which this stand-in does not draw.
        /// </summary>
        public static bool TryUse(string product, string settingId, ConfigScope scope, string label, bool requireProduct)
            => !Plugin.Services.Blocked.IsBlocked(product, settingId, scope, requireProduct);
    }
}
