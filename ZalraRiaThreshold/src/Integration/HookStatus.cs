/*
 * Lists hook states: wired, or still pending.
 */
namespace ZalraRia.Threshold.Integration;

public enum HookStatus
{
    Wired = 0,
    Pending = 1,
}
