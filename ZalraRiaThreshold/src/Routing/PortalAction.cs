/*
 * Lists the actions a player can take at a portal.
 */
namespace ZalraRia.Threshold.Routing;

public enum PortalAction
{
    Use = 0,
    UseTagEdit = 1,
    Enter = 2,
    Pick = 3,
    ReturnToHub = 4,
}
