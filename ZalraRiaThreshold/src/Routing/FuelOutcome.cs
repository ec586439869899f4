/*
 * Lists fuel outcomes: not needed, consume, or not enough.
 */
namespace ZalraRia.Threshold.Routing;

public enum FuelOutcome
{
    NotNeeded = 0,
    Consume = 1,
    NotEnough = 2,
}
