/*
 * Lists ore transport choices, from Blocked through to All.
 */
namespace ZalraRia.Threshold.Config;

public enum OreTransportMode
{
    Blocked = 0,
    StoneToStone = 1,
    FromStoneToWood = 2,
    All = 3,
}
