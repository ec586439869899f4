namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>A granted jump landing: the ship is moved into the destination gate.</summary>
public static class ShipJump
{
    public static void OnLanded(Ship ship, long sender, int jumpId, long playerId)
    {
    }
}
