/*
 * Lists route refusals: none, no access, or same portal.
 */
namespace ZalraRia.Threshold.Routing;

public enum RouteRefusal
{
    None = 0,
    NoAccess = 1,
    SamePortal = 2,
}
