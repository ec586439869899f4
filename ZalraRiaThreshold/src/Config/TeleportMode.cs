/*
 * Lists teleport modes: Map, TargetTeleport, or Default.
 */
namespace ZalraRia.Threshold.Config;

public enum TeleportMode
{
    Map = 0,
    TargetTeleport = 1,
    Default = 2,
}
