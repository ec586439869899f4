// Stand-in for the Unity engine's EventSystem (UnityEngine.EventSystems): only the members this plug-in calls.
// The first one enabled becomes current, as in Unity; it keeps the selected object and, each frame,
// sends it OnUpdateSelected, as its input module does.
namespace UnityEngine.EventSystems;

public class EventSystem : MonoBehaviour
{
    public static EventSystem current { get; set; }

    public GameObject currentSelectedGameObject { get; private set; }

    public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

    private void Update()
    {
        if (currentSelectedGameObject != null)
            currentSelectedGameObject.SendMessage("OnUpdateSelected");
    }

    private void OnEnable() => current ??= this;

    private void OnDisable()
    {
        if (current == this)
            current = null;
    }
}
