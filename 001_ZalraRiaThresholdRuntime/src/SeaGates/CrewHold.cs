namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Holds a crew member's teleport until the ship is there.</summary>
public static class CrewHold
{
    public static bool Holding { get; private set; }

    public static bool Step(Player player, float dt) => false;

    public static void Between(Player player)
    {
    }
}
