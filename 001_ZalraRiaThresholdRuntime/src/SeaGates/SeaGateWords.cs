namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The sea gates' words for the game's own text lookups.</summary>
public static class SeaGateWords
{
    public static string DefaultName => "";
}
