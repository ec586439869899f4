namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The sea gates' words for the game's own text lookups.</summary>
public static class SeaGateWords
{
    public static string DefaultName => Language.Add("sg_default_name", "Sea gate");

    public static string Pillar => Language.Add("sg_pillar", "Sea Gate Pillar");

    public static string PillarDescription => Language.Add("sg_pillar_desc", "Build two across the water to open a gate for ships.");
}
