using UnityEngine;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>The line between a gate's two pillars.</summary>
public readonly struct GateGeometry
{
    public readonly Vector3 Anchor;
    public readonly Vector3 Partner;

    public GateGeometry(Vector3 anchor, Vector3 partner)
    {
        Anchor = anchor;
        Partner = partner;
    }
}
