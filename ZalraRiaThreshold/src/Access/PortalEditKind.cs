/*
 * Lists the edit kinds a peer may request. Decide refuses unknown kinds as UnknownPortal.
 */
namespace ZalraRia.Threshold.Access;

/// <summary>
/// What a peer asks the host to do to a portal.  Wire values never change.
/// </summary>
public enum PortalEditKind
{
    CycleMode = 0,
    SetHub = 1,
    ClearHub = 2,
    SetTag = 3,
}
