using System;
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

    /// <summary>The gate's middle, where a ship passes and lands.</summary>
    public Vector3 Center => (Anchor + Partner) * 0.5f;

    /// <summary>The flat distance between the pillars.</summary>
    public float Width => ThresholdSeaGatePicker.Flat(Anchor, Partner);

    /// <summary>How far the pillars stand above or below each other.</summary>
    public float Rise => Math.Abs(Partner.y - Anchor.y);

    /// <summary>The flat unit direction out of the gate on a side (+1 or -1): square to the line.</summary>
    public Vector3 Out(int side)
    {
        float width = Width;
        // Two pillars on one spot have no line; the gate then faces north.
        if (width < 0.001f) return new Vector3(0f, 0f, side);
        return new Vector3(-(Partner.z - Anchor.z) / width * side, 0f, (Partner.x - Anchor.x) / width * side);
    }

    /// <summary>Signed flat distance of a point from the line, positive on side +1.</summary>
    public float Offset(Vector3 point)
    {
        Vector3 normal = Out(1);
        return (point.x - Anchor.x) * normal.x + (point.z - Anchor.z) * normal.z;
    }

    /// <summary>Where along the line a point lies, 0 at the anchor and 1 at the partner.</summary>
    public float Along(Vector3 point)
    {
        float width = Width;
        if (width < 0.001f) return 0f;
        return ((point.x - Anchor.x) * (Partner.x - Anchor.x) + (point.z - Anchor.z) * (Partner.z - Anchor.z)) / (width * width);
    }

    /// <summary>True when a move from one point to the next passes between the pillars.</summary>
    public bool Crossed(Vector3 from, Vector3 to)
    {
        float a = Offset(from), b = Offset(to);
        // A move that ends on the line counts once: only the step that reaches it, not the next one.
        if (a == 0f || Math.Sign(a) == Math.Sign(b)) return false;
        float t = a / (a - b);
        float along = Along(from + (to - from) * t);
        return along > 0f && along < 1f;
    }

    /// <summary>The rotation that faces out of the gate on a side.</summary>
    public Quaternion Facing(int side)
    {
        Vector3 dir = Out(side);
        return Quaternion.Euler(0f, MathF.Atan2(dir.x, dir.z) * Mathf.Rad2Deg, 0f);
    }
}
