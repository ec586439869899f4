/*
 * Lists actions a map icon click can trigger. None is zero.
 */
namespace ZalraRia.Threshold.Map;

public enum IconClickAction
{
    None = 0,
    HoldTravel = 1,
    PlacePin = 2,
    RemovePin = 3,
}
