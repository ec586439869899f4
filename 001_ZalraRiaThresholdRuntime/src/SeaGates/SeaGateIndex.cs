using System.Collections.Generic;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The server's list of gates, as the asker may see it.</summary>
public static class SeaGateIndex
{
    private static readonly List<SeaGateInfo> gates = new List<SeaGateInfo>();

    public static IReadOnlyList<SeaGateInfo> Gates => gates;

    public static void EnsureRegistered()
    {
    }

    public static void RequestFromServer()
    {
    }
}
