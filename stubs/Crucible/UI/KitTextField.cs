// Stand-in for the Crucible UI kit's text fields (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZalraRia.Cyribex.Crucible.UI
{
    public enum KitFieldMode
    {
        Single,
        Multi,
    }

    /// <summary>A field the player types into; setting its text is the typing.</summary>
    public sealed class KitTextField : MonoBehaviour
    {
        private TMP_Text shown;
        private string text = "";

        public KitFieldMode Mode { get; private set; }
        public string Placeholder { get; private set; }
        public RectTransform Rect => (RectTransform)transform;

        /// <summary>Raised with the new text whenever it changes.</summary>
        public event Action<string> Changed;

        public string Text
        {
            get => text;
            set
            {
                string next = value ?? "";
                if (Mode == KitFieldMode.Single)
                    next = next.Replace("\r", "").Replace("\n", "");
                if (next == text)
                    return;
                text = next;
                shown.text = text;
                Changed?.Invoke(text);
            }
        }

        public static KitTextField Create(RectTransform parent, string name, KitFieldMode mode, Vector2 at, Vector2 size,
            string placeholder)
        {
            if (parent == null)
                return null;
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            KitUnity.Place(rect, at, size);
            KitTextField field = go.AddComponent<KitTextField>();
            field.Mode = mode;
            field.Placeholder = placeholder ?? "";
            field.shown = KitCanvas.Text(rect, "Text", "", 16f, Color.white, TextAlignmentOptions.Left);
            return field;
        }

        /// <summary>Takes the keyboard: the player types into it until Enter or Escape, or until it is hidden.</summary>
        public void Focus()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        private void OnUpdateSelected()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
                EventSystem.current.SetSelectedGameObject(null);
        }

        private void OnDisable()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                EventSystem.current.SetSelectedGameObject(null);
        }

        public void Destroy() => Destroy(gameObject);
    }
}
