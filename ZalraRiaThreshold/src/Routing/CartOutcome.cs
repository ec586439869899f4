/*
 * Lists possible outcomes for a cart. None is zero.
 */
namespace ZalraRia.Threshold.Routing;

public enum CartOutcome
{
    None = 0,
    Bring = 1,
    StayOff = 2,
    StayBusy = 3,
    Refuse = 4,
}
