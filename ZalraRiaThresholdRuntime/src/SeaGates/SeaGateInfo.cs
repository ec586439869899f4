using UnityEngine;
using ZalraRia.Threshold.Access;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>
/// One gate's read-side view: its id, where it stands, its name and its access state.
/// </summary>
public readonly struct SeaGateInfo
{
    /// <summary>
    /// Every field is copied at construction. A snapshot does not follow later changes to the
    /// gate's ZDO.
    /// </summary>
    public readonly long Id;
    public readonly Vector3 Position;
    public readonly string Name;
    public readonly AccessMode Mode;
    public readonly long Owner;

    /// <summary>Construct a sea-gate snapshot.</summary>
    public SeaGateInfo(long id, Vector3 position, string name, AccessMode mode, long owner)
    {
        Id = id;
        Position = position;
        Name = name;
        Mode = mode;
        Owner = owner;
    }
}
