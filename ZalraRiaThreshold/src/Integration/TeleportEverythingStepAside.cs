using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraRia.Threshold.Integration;

// Whether Threshold's Extras stand down for Teleport Everything.
public static class TeleportEverythingStepAside
{
    // The companion's plugin GUID.
    public const string Guid = "odinplus.TeleportEverything";

    // The companion's display name.
    public const string Name = "TeleportEverything";

    // True when the GUID matches exactly, ignoring case, or belongs to the same family
    // by sharing the "odinplus.TeleportEverything." prefix.
    public static bool Installed(IEnumerable<string> installedGuids)
    {
        // Unlike the portal sources, this match ignores case and also accepts sub-GUIDs under the
        // family prefix.
        if (installedGuids is null) throw new ArgumentNullException(nameof(installedGuids));
        // A null entry is skipped, so it never matches and never throws.
        return installedGuids.Any(g => g is not null && (string.Equals(g, Guid, StringComparison.OrdinalIgnoreCase)
            || g.StartsWith("odinplus.TeleportEverything.", StringComparison.OrdinalIgnoreCase)));
    }

    // Whether Threshold's Extras are live: its master switch on and nothing stepped
    // aside.
    public static bool ExtrasActive(bool teleportEverythingInstalled, bool thresholdActive)
        => thresholdActive && !teleportEverythingInstalled;
}
