// Stand-in for the Unity engine's Time (UnityEngine): only the members this plug-in calls.
// The engine's clock is the host's to run: each value can be set, and Advance moves them all one frame on.
namespace UnityEngine;

public static class Time
{
    public static float time { get; set; }

    public static float unscaledTime { get; set; }

    public static float deltaTime { get; set; }

    public static double realtimeSinceStartupAsDouble { get; set; }

    public static int frameCount { get; set; }

    public static void Advance(float seconds)
    {
        deltaTime = seconds;
        time += seconds;
        unscaledTime += seconds;
        realtimeSinceStartupAsDouble += seconds;
        frameCount++;
    }
}
