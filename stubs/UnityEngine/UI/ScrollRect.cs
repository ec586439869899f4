// Stand-in for the Unity engine's ScrollRect and RectMask2D (UnityEngine.UI): only the members this plug-in calls.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ScrollRect : MonoBehaviour
{
    public RectTransform content { get; set; }

    public RectTransform viewport { get; set; }

    public bool horizontal { get; set; } = true;

    public bool vertical { get; set; } = true;
}

[RequireComponent(typeof(RectTransform))]
public class RectMask2D : MonoBehaviour
{
}
