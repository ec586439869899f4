// Stand-in for the Unity engine's Quaternion (UnityEngine): only the members this plug-in calls.
// Euler angles are in degrees and applied z, then x, then y, as in Unity.
using System;

namespace UnityEngine;

public struct Quaternion(float x, float y, float z, float w) : IEquatable<Quaternion>
{
    public float x = x;
    public float y = y;
    public float z = z;
    public float w = w;

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    public static Quaternion Euler(float x, float y, float z)
    {
        static Quaternion Axis(float degrees, int axis)
        {
            float half = degrees * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(half);
            return new Quaternion(axis == 0 ? s : 0f, axis == 1 ? s : 0f, axis == 2 ? s : 0f, MathF.Cos(half));
        }
        return Axis(y, 1) * Axis(x, 0) * Axis(z, 2);
    }

    public Vector3 eulerAngles
    {
        get
        {
            float sinX = Math.Clamp(2f * (w * x - y * z), -1f, 1f);
            float ax = MathF.Asin(sinX), ay, az;
            if (MathF.Abs(sinX) > 0.9999f)
            {
                // Looking straight up or down: the roll folds into the yaw.
                ay = 2f * MathF.Atan2(y, w);
                az = 0f;
            }
            else
            {
                ay = MathF.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
                az = MathF.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
            }
            return new Vector3(Degrees(ax), Degrees(ay), Degrees(az));
        }
    }

    // Unity reports Euler angles in [0, 360).
    private static float Degrees(float radians)
    {
        float d = radians * Mathf.Rad2Deg % 360f;
        return d < 0f ? d + 360f : d;
    }

    public static Quaternion Inverse(Quaternion q)
    {
        float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
        return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        // v + 2w(u x v) + 2u x (u x v), with u the vector part.
        var u = new Vector3(q.x, q.y, q.z);
        Vector3 t = Cross(u, v) * 2f;
        return v + t * q.w + Cross(u, t);
    }

    private static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
    public override bool Equals(object other) => other is Quaternion q && Equals(q);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
}
