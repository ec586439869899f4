/*
 * Chooses what a portal interaction does. RouteFacts bundles the action, the portal, the player's
 * view and the world's portals; Decide maps them to a Route; TravelRules.Decide later turns a
 * travel route into a plan. A route either leaves the game's own behaviour in place, opens the
 * picker, names a destination or hub, or is refused with a reason.
 */
using System;
using System.Collections.Generic;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Routing
{
    public sealed class RouteFacts
    {
        public RouteFacts(PortalAction action, bool productActive, PortalEntry portal, bool hasVanillaPair, ReturnToHubMode returnToHub, PortalEntry destination, IReadOnlyList<PortalEntry> world, AccessViewer viewer, bool accessModesEnabled, string homeHubKey = null)
        {
            Action = action;
            ProductActive = productActive;
            // The portal is required. A null world list becomes empty, so the home-hub lookup then
            // finds nothing.
            Portal = portal ?? throw new ArgumentNullException(nameof(portal));
            HasVanillaPair = hasVanillaPair;
            ReturnToHub = returnToHub;
            Destination = destination;
            // Without a world list, a return-to-hub never picks a hub and falls back to vanilla.
            World = world ?? Array.Empty<PortalEntry>();
            Viewer = viewer;
            AccessModesEnabled = accessModesEnabled;
            HomeHubKey = homeHubKey;
        }

        public PortalAction Action { get; }
        public bool ProductActive { get; }
        public PortalEntry Portal { get; }
        public bool HasVanillaPair { get; }
        public ReturnToHubMode ReturnToHub { get; }
        public PortalEntry Destination { get; }
        public IReadOnlyList<PortalEntry> World { get; }
        public AccessViewer Viewer { get; }
        public bool AccessModesEnabled { get; }
        public string HomeHubKey { get; }
    }

    public readonly struct Route
    {
        private Route(RouteKind kind, PortalEntry target, RouteRefusal refusal)
        {
            Kind = kind;
            Target = target;
            Refusal = refusal;
        }

        public RouteKind Kind { get; }
        public PortalEntry Target { get; }
        public RouteRefusal Refusal { get; }

        public static Route Vanilla => new Route(RouteKind.Vanilla, null, RouteRefusal.None);
        public static Route Picker => new Route(RouteKind.OpenPicker, null, RouteRefusal.None);
        public static Route To(PortalEntry target) => new Route(RouteKind.TravelToDestination, target, RouteRefusal.None);
        public static Route ToHub(PortalEntry hub) => new Route(RouteKind.TravelToHub, hub, RouteRefusal.None);
        /// <summary>
        /// Refused routes carry a reason and never a target.
        /// </summary>
        public static Route Refuse(RouteRefusal why) => new Route(RouteKind.Refused, null, why);

        /// <summary>
        /// Example output: "TravelToHub &lt;hub&gt;", or "Refused (SamePortal)" when there is a
        /// reason.
        /// </summary>
        public override string ToString() => Kind + (Target != null ? " " + Target : "") + (Refusal != RouteRefusal.None ? " (" + Refusal + ")" : "");
    }

    public static class RouteTable
    {
        public static Route Decide(RouteFacts facts)
        {
            if (facts == null) throw new ArgumentNullException(nameof(facts));
            // An inactive product, plain Use and UseTagEdit always keep the game's behaviour,
            // before any action-specific rule runs.
            if (!facts.ProductActive || facts.Action == PortalAction.Use || facts.Action == PortalAction.UseTagEdit)
                return Route.Vanilla;

            PortalEntry source = facts.Portal;
            switch (facts.Action)
            {
                case PortalAction.Pick:
                    // With no destination picked, the game's behaviour stays. Picking the portal
                    // itself is refused before access is checked, so SamePortal wins over
                    // NoAccess.
                    if (facts.Destination == null) return Route.Vanilla;
                    if (facts.Destination.Id.Equals(source.Id)) return Route.Refuse(RouteRefusal.SamePortal);
                    return PortalAccessRules.MayTarget(facts.Destination, facts.Viewer, facts.AccessModesEnabled)
                        ? Route.To(facts.Destination)
                        : Route.Refuse(RouteRefusal.NoAccess);
                case PortalAction.Enter:
                    // Entering always opens the picker; access is checked only when a destination
                    // is picked.
                    return Route.Picker;
                default:
                    // Any other action sends a non-hub portal to the home hub, depending on
                    // ReturnToHub. Off never redirects, and UnpairedOnly redirects only portals
                    // without a vanilla pair. Any other mode falls through to the hub lookup.
                    if (source.IsHub) return Route.Vanilla;
                    switch (facts.ReturnToHub)
                    {
                        case ReturnToHubMode.Off:
                            return Route.Vanilla;
                        case ReturnToHubMode.UnpairedOnly:
                            if (facts.HasVanillaPair) return Route.Vanilla;
                            break;
                    }
                    PortalEntry chosen = HomeHub.Resolve(facts.HomeHubKey, source, facts.World, facts.Viewer, facts.AccessModesEnabled).Hub;
                    // A missing or unusable home hub keeps the game's behaviour rather than
                    // refusing the traveller.
                    return chosen == null ? Route.Vanilla : Route.ToHub(chosen);
            }
        }
    }
}
