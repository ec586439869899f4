// Stand-in for the Crucible UI kit's buttons (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Cyribex.Crucible.UI
{
    public static class KitButton
    {
        /// <summary>A button with a caption, placed from the parent's top-left; null without a parent.</summary>
        public static Button Create(RectTransform parent, string name, string label, Action onClick, Vector2 at, Vector2 size)
        {
            if (parent == null)
                return null;
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            KitUnity.Place(rect, at, size);
            Button button = go.GetComponent<Button>();
            button.targetGraphic = go.GetComponent<Image>();
            KitCanvas.Text(rect, "Label", label, 16f, Color.white, TMPro.TextAlignmentOptions.Center);
            if (onClick != null)
                button.onClick.AddListener(() => onClick());
            return button;
        }
    }

    public enum KitGlyph
    {
        Close,
        CloseX,
    }

    /// <summary>A square button showing a glyph; the stand-in writes the glyph's name as its caption.</summary>
    public sealed class KitIconButton
    {
        private KitIconButton()
        {
        }

        public Button Button { get; private set; }
        public KitGlyph Glyph { get; private set; }

        public static KitIconButton Create(RectTransform parent, string name, KitGlyph glyph, Vector2 at, float size,
            Action<KitIconButton> onClick)
        {
            KitIconButton icon = new KitIconButton { Glyph = glyph };
            icon.Button = KitButton.Create(parent, name, glyph.ToString(), () => onClick?.Invoke(icon), at, new Vector2(size, size));
            return icon.Button != null ? icon : null;
        }
    }
}
