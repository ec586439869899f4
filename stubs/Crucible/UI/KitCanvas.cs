// Stand-in for the Crucible UI kit's canvas and text (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZalraRia.Cyribex.Crucible.UI
{
    /// <summary>The kit's screen: every window lives under Root. Nothing is drawn.</summary>
    public static class KitCanvas
    {
        /// <summary>The canvas every kit window is made under; null while the UI is inactive.</summary>
        public static RectTransform Root { get; private set; }

        /// <summary>The game's heading font, when one was found; this stand-in loads no fonts.</summary>
        public static TMP_FontAsset Heading { get; private set; }

        internal static void Start(bool active)
        {
            if (Root != null)
                Object.Destroy(Root.gameObject);
            Root = null;
            if (!active)
                return;
            GameObject canvas = new GameObject("Crucible.Canvas", typeof(RectTransform));
            Root = (RectTransform)canvas.transform;
            Root.sizeDelta = new Vector2(1920f, 1080f);
            // Focus and typing need an event system; the kit brings one when the game has none.
            if (EventSystem.current == null)
                canvas.AddComponent<EventSystem>();
        }

        /// <summary>A text under the parent. Size and wrapping only matter to drawing, which this stand-in does not do.</summary>
        public static TMP_Text Text(RectTransform parent, string name, string text, float size, Color colour,
            TextAlignmentOptions alignment, bool wrap = false)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            TMP_Text label = go.GetComponent<TMP_Text>();
            label.text = text ?? "";
            label.color = colour;
            label.alignment = alignment;
            return label;
        }
    }
}
