using HarmonyLib;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Two pillars open a portal for ships: the entry points the plug-in drives.</summary>
public static class SeaGates
{
    public static void Patch(Harmony harmony)
    {
    }

    public static void Tick()
    {
    }

    public static void Reset()
    {
    }
}
