namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Routed jump grants, each carrying a <see cref="JumpGrant"/>.</summary>
public static class SeaGateGrant
{
    public static void EnsureRegistered()
    {
    }

    public static void Clear()
    {
    }
}
