using System;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The ship ZDO's jump fields, and the shared clock they are stamped with.</summary>
public static class SeaGateFields
{
    public static readonly int StateKey = (ThresholdCore.ZdoPrefix + "seagate.state").GetStableHashCode();
    /// <summary>The stop's id: a new one each time the ship stops at a gate.</summary>
    public static readonly int StopKey = (ThresholdCore.ZdoPrefix + "seagate.stop").GetStableHashCode();
    /// <summary>The gate the ship stopped at.</summary>
    public static readonly int StopGateKey = (ThresholdCore.ZdoPrefix + "seagate.stopgate").GetStableHashCode();
    /// <summary>The granted jump's id and the gate it goes to.</summary>
    public static readonly int JumpKey = (ThresholdCore.ZdoPrefix + "seagate.jump").GetStableHashCode();
    public static readonly int DestKey = (ThresholdCore.ZdoPrefix + "seagate.dest").GetStableHashCode();
    /// <summary>Until when, on the shared clock, the ship takes no damage; while frozen or moved, until when it waits for its crew.</summary>
    public static readonly int ShieldKey = (ThresholdCore.ZdoPrefix + "seagate.shield").GetStableHashCode();

    public static JumpState GetState(ZDO zdo) => zdo == null ? JumpState.None : (JumpState)zdo.GetInt(StateKey, 0);

    /// <summary>Frozen, moved or choosing: the ship is held by a gate.</summary>
    public static bool Held(ZDO zdo) => GetState(zdo) is JumpState.Frozen or JumpState.Moved or JumpState.Choosing;

    /// <summary>The world's clock in ticks, the same on every peer; the machine's clock before a world runs.</summary>
    public static long Now => ZNet.instance != null ? ZNet.instance.GetTime().Ticks : DateTime.UtcNow.Ticks;

    public static long After(float seconds) => Now + TimeSpan.FromSeconds(Math.Max(0f, seconds)).Ticks;
}
