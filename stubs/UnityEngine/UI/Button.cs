// Stand-in for the Unity engine's Selectable and Button (UnityEngine.UI): only the members this plug-in calls.
using UnityEngine.Events;

namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Selectable : MonoBehaviour
{
    public bool interactable { get; set; } = true;

    public Graphic targetGraphic { get; set; }
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    public ButtonClickedEvent onClick { get; set; } = new();
}
