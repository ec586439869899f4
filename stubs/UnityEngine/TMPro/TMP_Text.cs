// Stand-in for TextMesh Pro's text components, font asset and alignment (TMPro): only the members this plug-in calls.
// The text is kept, never laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public abstract class TMP_Text : Graphic
{
    public string text { get; set; } = "";

    public TMP_FontAsset font { get; set; }

    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
}

public class TextMeshProUGUI : TMP_Text
{
}

public class TMP_FontAsset : Object
{
}

public enum TextAlignmentOptions
{
    TopLeft = 257,
    Top = 258,
    Left = 513,
    Center = 514,
    Right = 516,
    Bottom = 1026,
}
