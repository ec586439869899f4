// Stand-in for the Crucible UI kit's windows (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZalraRia.Cyribex.Crucible.UI
{
    /// <summary>A window on the kit's canvas: a panel object, shown while open, with a pad focus grid.</summary>
    public sealed class KitWindow : MonoBehaviour
    {
        private readonly Dictionary<Selectable, (int Column, int Row)> focus = new Dictionary<Selectable, (int, int)>();

        public string Id { get; private set; }
        public bool Modal { get; private set; }
        public bool IsOpen { get; private set; }
        public RectTransform Panel => (RectTransform)transform;

        public event Action Closed;

        /// <summary>The live kit windows, open or not.</summary>
        public static IEnumerable<KitWindow> All => KitCanvas.Root == null
            ? Enumerable.Empty<KitWindow>() : KitCanvas.Root.GetComponentsInChildren<KitWindow>(true);

        /// <summary>
        /// A new window with this id, or null while the UI is inactive or a window with the id
        /// lives. A title, when given, is written at its top.
        /// </summary>
        public static KitWindow Create(string id, Vector2 size, string title, bool open, bool modal)
        {
            if (!CrucibleUiPlugin.Active || KitCanvas.Root == null || All.Any(w => w.Id == id))
                return null;
            GameObject go = new GameObject("Window." + id, typeof(RectTransform), typeof(Image));
            go.SetActive(false);
            go.transform.SetParent(KitCanvas.Root, false);
            KitWindow window = go.AddComponent<KitWindow>();
            window.Id = id;
            window.Modal = modal;
            window.Panel.sizeDelta = size;
            if (title != null)
                KitCanvas.Text(window.Panel, "Title", title, 21f, Color.white, TMPro.TextAlignmentOptions.Left);
            if (open)
                window.Open();
            return window;
        }

        /// <summary>Shows the panel and, for a pad, focuses the first control of the grid.</summary>
        public void Open()
        {
            gameObject.SetActive(true);
            IsOpen = true;
            Selectable first = focus.OrderBy(p => p.Value.Row).ThenBy(p => p.Value.Column)
                .Select(p => p.Key).FirstOrDefault(s => s != null && s.interactable);
            if (MeadworksInput.GamepadActive && first != null && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(first.gameObject);
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            gameObject.SetActive(false);
            Closed?.Invoke();
        }

        public void Destroy()
        {
            Close();
            Destroy(gameObject);
        }

        /// <summary>Puts a control in the pad's focus grid.</summary>
        public void Focusable(Selectable control, int column, int row)
        {
            if (control != null)
                focus[control] = (column, row);
        }

        public void Unfocusable(Selectable control)
        {
            if (control is not null)
                focus.Remove(control);
        }
    }
}
