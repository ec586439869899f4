// Stand-in for the Unity engine's Graphic, Image and RawImage (UnityEngine.UI): only the members this plug-in calls.
// They keep what they would show; nothing is drawn.
namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public abstract class Graphic : MonoBehaviour
{
    public Color color { get; set; } = Color.white;

    public bool raycastTarget { get; set; } = true;

    public virtual Material material { get; set; }

    public RectTransform rectTransform => (RectTransform)transform;
}

public class Image : Graphic
{
    public Sprite sprite { get; set; }

    public bool preserveAspect { get; set; }
}

public class RawImage : Graphic
{
    public Rect uvRect { get; set; } = new(0f, 0f, 1f, 1f);
}
