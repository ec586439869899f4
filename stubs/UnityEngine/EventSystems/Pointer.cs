// Stand-in for the Unity engine's pointer events (UnityEngine.EventSystems): only the members this plug-in calls.
namespace UnityEngine.EventSystems;

public interface IEventSystemHandler
{
}

public interface IPointerClickHandler : IEventSystemHandler
{
    void OnPointerClick(PointerEventData eventData);
}

public interface IPointerEnterHandler : IEventSystemHandler
{
    void OnPointerEnter(PointerEventData eventData);
}

public class PointerEventData(EventSystem eventSystem)
{
    public enum InputButton
    {
        Left = 0,
        Right = 1,
        Middle = 2,
    }

    public EventSystem eventSystem { get; } = eventSystem;

    public InputButton button { get; set; }
}
