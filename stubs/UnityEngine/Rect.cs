// Stand-in for the Unity engine's Rect (UnityEngine): only the members this plug-in calls.
namespace UnityEngine;

public struct Rect(float x, float y, float width, float height)
{
    public float x { get; set; } = x;
    public float y { get; set; } = y;
    public float width { get; set; } = width;
    public float height { get; set; } = height;

    public float xMin => x;
    public float yMin => y;
    public Vector2 size => new(width, height);
}
