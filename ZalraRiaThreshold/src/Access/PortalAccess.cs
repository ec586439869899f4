using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Access;

/// <summary>A client's player and rank, as far as access rules see it.</summary>
public readonly struct AccessViewer
{
    public AccessViewer(long playerId, bool isAdmin)
    {
        PlayerId = playerId;
        IsAdmin = isAdmin;
    }

    public long PlayerId { get; }

    /// <summary>A host or an admin.</summary>
    public bool IsAdmin { get; }
}

/// <summary>Pure portal-access rules.</summary>
public static class PortalAccessRules
{
    /// <summary>The configured access toggle removes Private and Admin behaviour without erasing stored intent.</summary>
    public static AccessMode EffectiveMode(AccessMode mode, bool modesEnabled)
        => modesEnabled ? mode : AccessMode.Public;

    /// <summary>May this viewer send an entry of this list through the gate?</summary>
    public static bool MayTarget(PortalEntry portal, AccessViewer viewer, bool modesEnabled)
    {
        if (portal == null) throw new ArgumentNullException(nameof(portal));
        return MayTarget(portal.Mode, portal.Owner, viewer, modesEnabled);
    }

    public static bool MayTarget(AccessMode mode, long owner, AccessViewer viewer, bool modesEnabled)
    {
        // An admin reaches every portal, even when access modes are off.
        if (viewer.IsAdmin) return true;
        // With modes off every portal acts Public; the stored mode is kept, so turning modes back
        // on restores it.
        return EffectiveMode(mode, modesEnabled) switch
        {
            AccessMode.Public => true,
            AccessMode.Private => owner != 0 && owner == viewer.PlayerId,
            _ => false,
        };
    }

    /// <summary>The modes offered on a button the viewer may press, in cycle order. Shared
    /// so the dialog and the cycle cannot offer different ones.</summary>
    public static IReadOnlyList<AccessMode> Offered(AccessViewer viewer)
    {
        var modes = new List<AccessMode> { AccessMode.Public, AccessMode.Private };
        // Admin comes last, so the cycle runs Public, Private, Admin for admins and Public,
        // Private for everyone else.
        if (viewer.IsAdmin) modes.Add(AccessMode.Admin);
        return modes;
    }

    /// <summary>The mode after this one for this viewer, wrapping Public, Private, Admin (or straight back to Public).</summary>
    public static AccessMode NextMode(AccessMode mode, AccessViewer viewer)
    {
        var offered = Offered(viewer);
        var index = -1;
        // Modes are distinct, so at most one index matches.
        for (var i = 0; i < offered.Count; i++) if (offered[i] == mode) index = i;
        // A mode this viewer could not set anyway (data the host wrote, a rank change) restarts the cycle.
        return index < 0 ? AccessMode.Public : offered[(index + 1) % offered.Count];
    }

    /// <summary>May this viewer set a portal to this mode?</summary>
    public static bool MaySet(AccessMode mode, AccessViewer viewer)
        => Enum.IsDefined(typeof(AccessMode), mode) && Offered(viewer).Contains(mode);

    /// <summary>May this viewer change a portal with this mode and owner? Unowned and own portals
    /// may change; an admin may change anyone else's unless it is Private.</summary>
    public static bool MayCycle(AccessMode mode, long owner, AccessViewer viewer)
        => owner == 0 || owner == viewer.PlayerId || (viewer.IsAdmin && mode != AccessMode.Private);
}
