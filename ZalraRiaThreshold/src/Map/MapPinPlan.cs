using System;
using System.Collections.Generic;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Picker;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Routing;

namespace ZalraRia.Threshold.Map
{
    /// <summary>
    /// What one map marker stands for.
    /// </summary>
    public enum MapPinKind
    {
        /// <summary>A free portal, the plain dot a normal list reads.</summary>
        Portal = 0,

        /// <summary>A hub portal.</summary>
        Hub = 1,

        /// <summary>
        /// Where the player is standing, on the portal itself rather than beside it.
        /// </summary>
        Here = 2,

        /// <summary>
        /// The player's own marker, always the last pin of a plan.
        /// </summary>
        Player = 3,
    }

    /// <summary>
    /// One marker the map is asked to draw.
    /// <para>
    /// The radius is deliberately not a field. Whether a given portal may be changed reads the engine's
    /// hub radii, so a radius here would be a second opinion that could say yes where the portal
    /// refuses.
    /// </para>
    /// </summary>
    public sealed class MapPinSpec
    {
        internal MapPinSpec(MapPinKind kind, PortalEntry? portal, string label, bool favourite, bool home = false, AccessMode mode = AccessMode.Public, bool stone = false)
        {
            IsStone = stone;
            Kind = kind;
            Mode = mode;
            Portal = portal;
            Label = label;
            IsFavourite = favourite;
            IsHome = home;
        }

        /// <summary>What this marker stands for.</summary>
        public MapPinKind Kind { get; }

        /// <summary>The portal it stands for, absent on the player's own marker.</summary>
        public PortalEntry? Portal { get; }

        /// <summary>The marker's text.</summary>
        public string Label { get; }

        /// <summary>Whether the player keeps this one as a favourite.</summary>
        public bool IsFavourite { get; }

        /// <summary>
        /// The access world this portal answers, which is what the map tints it by rather than the
        /// section, read through the one rule that weakens it to public while the mode setting is off,
        /// so the pin never disagrees with the row beside it. Public on the player's marker.
        /// </summary>
        public AccessMode Mode { get; }

        /// <summary>
        /// Whether this destination accepts every item rather than only portal rods, set only while
        /// that is being highlighted.
        /// </summary>
        public bool IsStone { get; }

        /// <summary>Whether this is its owner's home, which only a hub can be.</summary>
        public bool IsHome { get; }

        /// <summary>True for the here and player markers, which are always drawn.</summary>
        public bool AlwaysShow => Kind == MapPinKind.Here || Kind == MapPinKind.Player;
    }

    /// <summary>
    /// Every marker the map is asked to draw, and what each of them refers to.
    /// <para>
    /// Indexes are ours. The engine's are its own list indexes, and the two agree only while this
    /// plug-in's pins are the last ones added, which the tests hold.
    /// </para>
    /// </summary>
    public sealed class MapPinPlan
    {
        private MapPinPlan(IReadOnlyList<MapPinSpec> pins, int destinations, int here, int player, PortalEntry? returnHub)
        {
            Pins = pins;
            DestinationCount = destinations;
            HereIndex = here;
            PlayerIndex = player;
            ReturnHub = returnHub;
            // Must run after Pins and DestinationCount are set, since IndexOf reads both. A return
            // stone absent from the destinations gives -1.
            ReturnHubIndex = returnHub != null ? IndexOf(returnHub.Id) : -1;
        }

        /// <summary>Every marker, destinations first and the player's own last.</summary>
        public IReadOnlyList<MapPinSpec> Pins { get; }

        /// <summary>
        /// How many of the leading pins are destinations, which is all a pick or a rebuild should look
        /// at.
        /// </summary>
        public int DestinationCount { get; }

        /// <summary>The marker for where the player is standing, or -1 outside a portal.</summary>
        public int HereIndex { get; }

        /// <summary>The player's own marker, which is always the last pin.</summary>
        public int PlayerIndex { get; }

        /// <summary>
        /// The stone a return is armed to restore, or null.
        /// </summary>
        public PortalEntry? ReturnHub { get; }

        /// <summary>The destination pin of the return stone, or -1 when no return pin applies.</summary>
        public int ReturnHubIndex { get; }

        /// <summary>Builds the plan the picker and the map are both drawn from.</summary>
        /// <param name="groups">Every destination, for the current runtime rather than one cached at an earlier level.</param>
        /// <param name="current">Where the player stands, or null if no portal is open.</param>
        /// <param name="returnHub">The player's saved return, which may not be in the runtime data.</param>
        /// <param name="homeHubKey">
        /// The player's saved home, as stored, so home can be marked and the set/clear action can be
        /// shown.
        /// </param>
        /// <param name="accessModesEnabled">Renders every access mode as public when false.</param>
        /// <param name="highlightStone">Marks each stone that accepts every item. Comfort display, defaults off.</param>
        public static MapPinPlan Build(IReadOnlyList<PickerGroup> groups, PortalEntry? current, PortalEntry? returnHub = null, string? homeHubKey = null, bool accessModesEnabled = true, bool highlightStone = false)
        {
            if (groups == null) throw new ArgumentNullException(nameof(groups));
            string? home = HomeHub.Parse(homeHubKey);
            var pins = new List<MapPinSpec>();
            foreach (var group in groups)
                foreach (var row in group.Rows)
                {
                    // Only a hub can be home. The match is on the portal's position key against
                    // the parsed stored key, not on its id.
                    bool isHome = home != null && row.Portal.IsHub && PortalKey.Of(row.Portal.Position) == home;
                    pins.Add(new MapPinSpec(row.Portal.IsHub ? MapPinKind.Hub : MapPinKind.Portal, row.Portal, row.Label, row.IsFavourite, isHome, PortalAccessRules.EffectiveMode(row.Portal.Mode, accessModesEnabled), highlightStone && row.Portal.AllowsAllItems));
                }
            // Taken before the here and player markers are added, so DestinationCount covers
            // destination pins only.
            int destinations = pins.Count;

            int here = -1;
            if (current != null)
            {
                // The here marker sits right after the destinations, and only when a portal is
                // current.
                here = pins.Count;
                pins.Add(new MapPinSpec(MapPinKind.Here, current, PickerList.LabelOf(current), favourite: false, home: false, PortalAccessRules.EffectiveMode(current.Mode, accessModesEnabled), highlightStone && current.AllowsAllItems));
            }

            // Always last, so anything that walks the destinations never meets the player's marker
            // among them.
            pins.Add(new MapPinSpec(MapPinKind.Player, null, "", favourite: false));
            // The player marker is always the last pin, so its index is Count - 1.
            return new MapPinPlan(pins.AsReadOnly(), destinations, here, pins.Count - 1, returnHub);
        }

        /// <summary>The portal a destination index stands for, or null past the destinations.</summary>
        public PortalEntry? DestinationAt(int index) => index >= 0 && index < DestinationCount ? Pins[index].Portal : null;

        /// <summary>The portal at a destination that home may be set to, or null.</summary>
        public PortalEntry? HomeCandidateAt(int index)
        {
            var portal = DestinationAt(index);
            return portal != null && HomeHub.CanSet(portal) ? portal : null;
        }

        /// <summary>A destination's index, or -1, which is how a ring finds its marker again after a rebuild.</summary>
        public int IndexOf(PortalId id)
        {
            // Only destinations are searched, so the here pin never answers for a portal even when
            // it stands on one.
            for (int i = 0; i < DestinationCount; i++)
                if (Pins[i].Portal.Id.Equals(id)) return i;
            return -1;
        }
    }
}
