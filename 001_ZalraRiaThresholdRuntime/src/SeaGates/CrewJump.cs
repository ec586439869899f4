namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Moves each player aboard with the ship.</summary>
public static class CrewJump
{
    public static void EnsureRegistered()
    {
    }
}
