// Stand-in for the Unity engine's Vector3 (UnityEngine): only the members this plug-in calls.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector3(float x, float y, float z) : IEquatable<Vector3>, IFormattable
{
    public float x = x;
    public float y = y;
    public float z = z;

    public static Vector3 zero => new(0f, 0f, 0f);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    // Unity counts vectors closer than 1e-5 as equal.
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude * (a - b).magnitude < 9.99999944E-11f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    public override bool Equals(object other) => other is Vector3 v && Equals(v);
    /// <summary>
    /// HashCode.Combine is seeded per process, so these hashes differ between runs, unlike Unity's
    /// Vector3 hash, a fixed mix of the component hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(x, y, z);

    public override string ToString() => ToString(null, null);
    public string ToString(string format) => ToString(format, null);
    public string ToString(string format, IFormatProvider formatProvider)
    {
        formatProvider ??= CultureInfo.InvariantCulture.NumberFormat;
        format = string.IsNullOrEmpty(format) ? "F2" : format;
        return $"({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)}, {z.ToString(format, formatProvider)})";
    }
}
