/*
 * Stores and finds a player's chosen home hub. DataKey names the per-world slot, Format turns a
 * hub into its position key for saving, and Parse checks a saved string. Resolve matches that key
 * against the hubs the viewer may use from the current portal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Routing
{
    public readonly struct HomeHubPick
    {
        public HomeHubPick(PortalEntry hub, HomeHubSource source)
        {
            Hub = hub;
            Source = source;
        }

        public PortalEntry Hub { get; }
        public HomeHubSource Source { get; }
    }

    public static class HomeHub
    {
        public static string DataKey(long worldId)
        {
            return "Threshold.homeHub." + worldId.ToString(CultureInfo.InvariantCulture);
        }

        public static bool CanSet(PortalEntry portal)
        {
            return portal != null && portal.IsHub;
        }

        public static string Format(PortalEntry hub)
        {
            // Only hubs may be saved, so a home key always names a hub position.
            if (!CanSet(hub)) throw new ArgumentException("Only a hub can be a home hub.", nameof(hub));
            return PortalKey.Of(hub.Position);
        }

        public static string Parse(string raw)
        {
            // Null input stays null, and surrounding whitespace is dropped before the key check.
            string key = raw?.Trim();
            return PortalKey.IsKey(key) ? key : null;
        }

        public static HomeHubPick Resolve(string homeKey, PortalEntry portal, IEnumerable<PortalEntry> world, AccessViewer viewer, bool accessModesEnabled)
        {
            if (portal == null) throw new ArgumentNullException(nameof(portal));
            // The candidate hubs exclude the portal being used and any hub the viewer may not
            // target. A null world gives no hubs.
            List<PortalEntry> hubs = (world ?? Enumerable.Empty<PortalEntry>())
                .Where(p => p.IsHub && !p.Id.Equals(portal.Id) && PortalAccessRules.MayTarget(p, viewer, accessModesEnabled))
                .ToList();
            string key = Parse(homeKey);
            if (key == null) return new HomeHubPick(null, HomeHubSource.None);
            PortalEntry chosen = hubs.FirstOrDefault(p => PortalKey.Of(p.Position) == key);
            // A key that does not parse gives None. A key that parses but matches no remaining hub
            // gives Unusable, which also covers a home hub that is the current portal.
            return chosen == null ? new HomeHubPick(null, HomeHubSource.Unusable) : new HomeHubPick(chosen, HomeHubSource.Home);
        }
    }
}
