/*
 * Lists route kinds, from Vanilla behaviour to a refusal.
 */
namespace ZalraRia.Threshold.Routing;

public enum RouteKind
{
    Vanilla = 0,
    OpenPicker = 1,
    TravelToDestination = 2,
    TravelToHub = 3,
    Refused = 4,
}
