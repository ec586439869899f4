// Stand-in for the Unity engine's Vector4 (UnityEngine): only the members this plug-in calls.
namespace UnityEngine;

public struct Vector4(float x, float y, float z, float w)
{
    public float x = x;
    public float y = y;
    public float z = z;
    public float w = w;

    public static Vector4 zero => new(0f, 0f, 0f, 0f);
}
