using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Picker
{
    /// <summary>
    /// Which teleport modes send travel through the picker, and what each of them lets a player enter.
    /// </summary>
    public static class PortalModeRules
    {
        /// <summary>Whether <paramref name="mode"/> routes travel through the picker at all.</summary>
        public static bool Routes(TeleportMode mode) => mode == default(TeleportMode) || mode == TeleportMode.TargetTeleport;

        /// <summary>
        /// Whether a routing mode lets <paramref name="portal"/> be entered; target teleport only takes
        /// tagged portals.
        /// </summary>
        public static bool CanEnter(TeleportMode mode, PortalEntry portal) =>
            Routes(mode) && (mode != TeleportMode.TargetTeleport || portal.IsTagged);

        /// <summary>
        /// Every tagged destination, favourites first, then by tag and then by distance.
        /// </summary>
        public static IReadOnlyList<PickerRow> NamedChoices(PickerQuery query) =>
            PickerList.Build(query)
                .SelectMany(group => group.Rows)
                .Where(row => row.Portal.IsTagged)
                .OrderByDescending(row => row.IsFavourite)
                .ThenBy(row => row.Portal.Tag.Trim(), StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(row => row.Distance)
                .ToArray();
    }
}
