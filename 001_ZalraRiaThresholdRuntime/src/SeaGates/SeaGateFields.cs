namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The ship ZDO's jump fields, and the shared clock they are stamped with.</summary>
public static class SeaGateFields
{
    public static readonly int StopKey = (ThresholdCore.ZdoPrefix + "seagate.stop").GetStableHashCode();
    public static readonly int StopGateKey = (ThresholdCore.ZdoPrefix + "seagate.stopgate").GetStableHashCode();

    public static JumpState GetState(ZDO zdo) => JumpState.None;

    public static long Now => 0L;

    public static long After(float seconds) => 0L;
}
