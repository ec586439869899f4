// Stand-in for the Unity engine's Input (UnityEngine): only the members this plug-in calls.
// The host says which keys go down or up; "down this frame" lasts until the host calls NextFrame.
using System.Collections.Generic;

namespace UnityEngine;

public static class Input
{
    private static readonly HashSet<KeyCode> held = new();
    private static readonly HashSet<KeyCode> pressed = new();

    public static bool GetKey(KeyCode key) => held.Contains(key);

    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

    public static void SetKey(KeyCode key, bool down)
    {
        if (down && held.Add(key))
            pressed.Add(key);
        else if (!down)
            held.Remove(key);
    }

    public static void NextFrame() => pressed.Clear();
}
