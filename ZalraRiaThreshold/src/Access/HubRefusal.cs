/*
 * Lists hub-specific refusals. Each name except None also exists in EditRefusal, and
 * PortalEdits.Map relies on that match.
 */
namespace ZalraRia.Threshold.Access;

/// <summary>
/// Why a hub cannot be set as asked.
/// </summary>
public enum HubRefusal
{
    /// <summary>
    /// Renaming a value here makes PortalEdits.Map fall back to EditRefusal.NotAdmin.
    /// </summary>
    None = 0,

    /// <summary>Hubs are kept to their creator or an admin.</summary>
    NotCreatorOrAdmin = 1,

    /// <summary>Hubs are kept to admins.</summary>
    NotAdmin = 2,

    /// <summary>The hub limit is reached.</summary>
    LimitReached = 3,

    /// <summary>Another hub already carries this name, so the pick list keeps them apart.</summary>
    NameTaken = 4,

    /// <summary>A name with nothing left in it is no name.</summary>
    EmptyName = 5,

    /// <summary>Tags own their own travel; one portal is not both a tag and a hub pick.</summary>
    TaggedPortal = 6,
}
