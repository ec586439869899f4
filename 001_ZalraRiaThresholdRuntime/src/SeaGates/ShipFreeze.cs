namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Holds a stopped ship still.</summary>
public static class ShipFreeze
{
    public static void KnowShip(ZDO shipZdo)
    {
    }
}
