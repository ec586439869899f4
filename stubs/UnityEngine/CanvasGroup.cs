// Stand-in for the Unity engine's CanvasGroup (UnityEngine): only the members this plug-in calls.
namespace UnityEngine;

public class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
}
