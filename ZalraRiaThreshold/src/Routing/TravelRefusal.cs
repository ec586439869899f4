/*
 * Lists travel refusals. None, zero, means travel may proceed.
 */
namespace ZalraRia.Threshold.Routing;

public enum TravelRefusal
{
    None = 0,
    NoDestination = 1,
    SamePortal = 2,
    NoAccess = 3,
    WorldBlocked = 4,
    BossBlocked = 5,
    Carry = 6,
    Fuel = 7,
}
