namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The helmsman's pick of a destination gate, checked on the ship's owner.</summary>
public static class JumpChoice
{
    public static void OnPick(Ship ship, long sender, int stopId, long gateId)
    {
    }
}
