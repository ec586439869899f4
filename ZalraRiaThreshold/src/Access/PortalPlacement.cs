/*
 * Works out the mode and owner to stamp on a newly placed portal, and whether stamping is still
 * due. Fields returns a PortalWrite with a default portal id, so the caller must point it at the
 * placed portal. Applies limits stamping to a placement made now on a portal with no stored mode.
 */
using System;

namespace ZalraRia.Threshold.Access;

/// <summary>
/// Who a freshly placed portal belongs to, and how it starts out.
/// </summary>
public static class PortalPlacement
{
    /// <summary>
    /// What to write on a portal just placed, and where it will be attributed to.
    /// </summary>
    /// <returns>
    /// <c>null</c> when placement should fall back to its own behaviour; fields otherwise.
    /// An undefined mode falls back to <b>public</b>.
    /// </returns>
    public static PortalWrite? Fields(AccessMode defaultMode, long creator, bool modesEnabled)
    {
        // With modes off, or with no known creator, no write is produced at all.
        if (!modesEnabled || creator == 0L)
        {
            return null;
        }

        var mode = Enum.IsDefined(typeof(AccessMode), defaultMode) ? defaultMode : AccessMode.Public;
        // Public portals are written without an owner.
        long? owner = mode == AccessMode.Public ? null : creator;
        return new PortalWrite(default, mode, owner, null);
    }

    /// <summary>
    /// Whether this placement must still be stamped: placed now, with no mode stored yet.
    /// </summary>
    public static bool Applies(bool placedNow, int storedMode)
    {
        // Minus one marks "no mode stored". A stored 0 (Public) means the portal was already
        // stamped, so this returns false.
        return placedNow && storedMode == -1;
    }
}
