/*
 * Lists the reasons the host gives for refusing an edit. Zero means allowed. PortalEdits.Map
 * matches HubRefusal values to these by name, not by number, so a hub refusal's name must also
 * appear here.
 */
namespace ZalraRia.Threshold.Access;

/// <summary>
/// Why the host refused or had to cap an edit.  New values only at the end: the number crosses
/// the wire as a byte.
/// </summary>
public enum EditRefusal
{
    /// <summary>
    /// None is the only value for which EditOutcome.Allowed is true.
    /// </summary>
    None = 0,
    UnknownPortal = 1,
    /// <summary>
    /// Sent when the actor id is zero.
    /// </summary>
    UnknownPlayer = 2,

    /// <summary>Modes are off on this world.</summary>
    ModesOff = 3,

    /// <summary>A private or admin portal is not the player's.</summary>
    NotOwner = 4,

    /// <summary>The server allows hubs, but only their creator or an admin.</summary>
    NotCreatorOrAdmin = 5,

    /// <summary>The server allows hubs from admins alone.</summary>
    NotAdmin = 6,

    /// <summary>The hub limit is reached.</summary>
    LimitReached = 7,

    /// <summary>Another hub carries the same name.</summary>
    NameTaken = 8,

    /// <summary>
    /// Reached through the by-name mapping from HubRefusal.EmptyName.
    /// </summary>
    EmptyName = 9,

    /// <summary>Tags are one behaviour; a tagged portal cannot also answer a hub pick.</summary>
    TaggedPortal = 10,

    /// <summary>The tag of a private or admin portal belongs to its owner or an admin.</summary>
    TagLocked = 11,
}
