// Stand-in for the Unity engine's Vector2 (UnityEngine): only the members this plug-in calls.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2(float x, float y) : IEquatable<Vector2>, IFormattable
{
    public float x = x;
    public float y = y;

    public static Vector2 zero => new(0f, 0f);
    public static Vector2 one => new(1f, 1f);

    public float magnitude => MathF.Sqrt(x * x + y * y);

    public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);

    // Unity counts vectors closer than 1e-5 as equal.
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).x * (a - b).x + (a - b).y * (a - b).y < 9.99999944E-11f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);


    public bool Equals(Vector2 other) => x.Equals(other.x) && y.Equals(other.y);
    public override bool Equals(object other) => other is Vector2 v && Equals(v);
    /// <summary>
    /// HashCode.Combine is seeded per process, so these hashes differ between runs, unlike Unity's
    /// Vector2 hash, a fixed mix of the component hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(x, y);

    public override string ToString() => ToString(null, null);
    public string ToString(string format) => ToString(format, null);
    public string ToString(string format, IFormatProvider formatProvider)
    {
        formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
        format = string.IsNullOrEmpty(format) ? "F2" : format;
        return $"({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)})";
    }
}
