using System;
using System.Collections.Generic;
using ZalraRia.Threshold.Localization;
using ZalraRia.Threshold.Map;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Picker
{
    /// <summary>One visible row of the picker window, or a category header.</summary>
    public sealed class PickerLine
    {
        internal PickerLine(PickerLineKind kind, PickerCategory category, PickerRow? row, int pin, bool home)
        {
            Kind = kind;
            Category = category;
            Row = row;
            Pin = pin;
            IsHome = home;
        }

        /// <summary>Whether this line is a category heading or a selectable portal.</summary>
        public PickerLineKind Kind { get; }

        /// <summary>The category this line stands in.</summary>
        public PickerCategory Category { get; }

        /// <summary>The portal a portal line stands for, absent for a header.</summary>
        public PickerRow? Row { get; }

        /// <summary>
        /// This portal's slot on the map, or -1 for a header.
        /// <para>
        /// Carried on the line rather than recovered by searching for the row, because the path it
        /// travels already knows its index.
        /// </para>
        /// </summary>
        public int Pin { get; }

        /// <summary>Whether this portal is its player's home, which the window marks and the menu acts on.</summary>
        public bool IsHome { get; }
    }

    /// <summary>
    /// The window as a picker is actually flown: one vertical list in fixed category order, rendered
    /// one line at a time.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This is what lets a portal be selected from its list line and not only from a map pin. Built
    /// from the same <see cref="PickerList"/> ranking the groups carry, so the list changes no
    /// ordering.
    /// </para>
    /// <para>
    /// Lines, not widgets: the window decides how to draw each one and what a click on it means, and
    /// that split is what lets it be exercised without an Engine at all.
    /// </para>
    /// </remarks>
    public sealed class PickerView
    {
        private readonly int[] lineOfPin;

        private PickerView(IReadOnlyList<PickerLine> lines, MapPinPlan plan, SourceHubAction sourceHub, int[] lineOfPin)
        {
            Lines = lines;
            Plan = plan;
            SourceHub = sourceHub;
            this.lineOfPin = lineOfPin;
        }

        /// <summary>Every line in order, headers included.</summary>
        public IReadOnlyList<PickerLine> Lines { get; }

        /// <summary>
        /// The pins this list and its map are both drawn from, over destinations, the current portal
        /// and the player.
        /// </summary>
        /// <remarks>
        /// One plan rather than one per panel: the picker flies one list, so there is one place a pin
        /// is kept and one place a ring is derived.
        /// </remarks>
        public MapPinPlan Plan { get; }

        /// <summary>
        /// The action the top row offers: <see cref="SourceHubAction.ClearHub"/> at a hub,
        /// <see cref="SourceHubAction.SetHub"/> at an untagged free portal, or
        /// <see cref="SourceHubAction.None"/> at a tagged one or out of session.
        /// </summary>
        public SourceHubAction SourceHub { get; }

        /// <summary>The stone a return finds again, or null when nothing applies.</summary>
        public PortalEntry? ReturnHub => Plan.ReturnHub;

        /// <summary>True when there is nothing to travel to at all.</summary>
        public bool IsEmpty => Plan.DestinationCount == 0;

        /// <summary>Builds the window's single list from the current portals and where the player stands.</summary>
        /// <param name="groups">
        /// Public, Private and Admin in display order; each already ranked, and an empty group is
        /// dropped here rather than left to draw a header with nothing under it.
        /// </param>
        /// <param name="current">Where the player stands, null out of session.</param>
        /// <param name="returnHub">The stone a return finds again, or null.</param>
        /// <param name="homeHubKey">The saved home, as stored, or null.</param>
        /// <param name="accessModesEnabled">
        /// False renders every access mode as public, so privacy affects neither the row decorations
        /// nor the map while routing and names are unchanged.
        /// </param>
        /// <param name="highlightStone">Marks each stone that accepts every item. Comfort display, defaults off.</param>
        public static PickerView Build(IReadOnlyList<PickerGroup> groups, PortalEntry? current, PortalEntry? returnHub, string? homeHubKey, bool accessModesEnabled = true, bool highlightStone = false)
        {
            if (groups == null) throw new ArgumentNullException(nameof(groups));

            // One plan, rather than one per panel: the picker flies one list and draws its map from
            // the same pins, so there is exactly one place a pin is kept and one place a ring is
            // derived from.
            var plan = MapPinPlan.Build(groups, current, returnHub, homeHubKey, accessModesEnabled, highlightStone);

            var lines = new List<PickerLine>();
            // There is one slot for every pin, including the here and player markers. Those never
            // get a line, so they keep -1.
            var lineOfPin = new int[plan.Pins.Count];
            for (int i = 0; i < lineOfPin.Length; i++) lineOfPin[i] = -1;

            // Pin by pin, not row by row: the plan's destinations are the groups' portals in order,
            // so walking the groups again and counting reproduces the indexes the pins already carry,
            // which is exactly what a separate derivation cannot promise.
            int pin = 0;
            foreach (var group in groups)
            {
                // Skipping an empty group cannot shift the count, because it has no rows and the
                // plan has no pins for it either.
                if (group.Rows.Count == 0) continue;
                lines.Add(new PickerLine(PickerLineKind.Header, group.Category, null, -1, false));
                foreach (var row in group.Rows)
                {
                    // Recorded before the Add, so it is the index the portal line is about to
                    // take.
                    lineOfPin[pin] = lines.Count;
                    // Passing plan.Pins[pin] assumes the plan added destinations in this same
                    // group-then-row order. Reordering either walk would mismatch lines and pins.
                    lines.Add(new PickerLine(PickerLineKind.Portal, group.Category, row, pin, plan.Pins[pin].IsHome));
                    pin++;
                }
            }

            // A hub can be cleared, an untagged free portal can be made one, and a tagged portal or no
            // portal at all offers nothing.
            var source = current == null ? SourceHubAction.None
                         : current.IsHub ? SourceHubAction.ClearHub
                         : current.IsTagged ? SourceHubAction.None
                         : SourceHubAction.SetHub;

            return new PickerView(lines.AsReadOnly(), plan, source, lineOfPin);
        }

        /// <summary>The line a pin sits on, or -1 when nothing can be selected there.</summary>
        public int LineOfPin(int pin) => pin >= 0 && pin < lineOfPin.Length ? lineOfPin[pin] : -1;

        /// <summary>The destination the line stands for, or null on a header or past the end.</summary>
        public PortalEntry? Destination(int line) => line >= 0 && line < Lines.Count ? Plan.DestinationAt(Lines[line].Pin) : null;

        /// <summary>The line's home action's text key, or null when it offers none.</summary>
        /// <remarks>
        /// "set home" below a portal that is not yet home, "clear home" below the one that is, and
        /// nothing below a portal a home cannot be set to.
        /// </remarks>
        public string? HomeActionKey(int line)
        {
            if (line < 0 || line >= Lines.Count) return null;
            // Headers reach this check with Pin -1 and get null here.
            if (Plan.HomeCandidateAt(Lines[line].Pin) == null) return null;
            return Lines[line].IsHome ? ThresholdTextKeys.PickerClearHome : ThresholdTextKeys.PickerSetHome;
        }

        /// <summary>The text key a source-hub action is shown under, or null for none.</summary>
        public static string? TextKey(SourceHubAction action) => action switch
        {
            SourceHubAction.ClearHub => ThresholdTextKeys.PickerClearHub,
            SourceHubAction.SetHub => ThresholdTextKeys.PickerSetHub,
            _ => null,
        };
    }
}
