// Stand-in for the Crucible UI kit's map view (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible.UI
{
    /// <summary>A pin on the map view, at a point in map space (0 to 1 on each axis).</summary>
    public sealed class KitMapPin(Vector2 at, Sprite icon, string label, bool alwaysShow)
    {
        public Vector2 At { get; internal set; } = at;
        public float Rotation { get; internal set; }
        public Sprite Icon { get; } = icon;
        public string Label { get; set; } = label;
        public bool AlwaysShow { get; } = alwaysShow;
        public Color Tint { get; set; } = Color.white;
    }

    /// <summary>What part of the map the view looks at.</summary>
    public sealed class KitMapCamera
    {
        public const float MinZoom = 1f;
        public const float MaxZoom = 16f;

        public float Zoom { get; private set; } = MinZoom;
        public KitVector Centre { get; private set; } = new KitVector(0.5f, 0.5f);

        public void SetZoom(float zoom) => Zoom = Math.Clamp(zoom, MinZoom, MaxZoom);

        public void CenterOn(KitVector at) => Centre = new KitVector(Math.Clamp(at.X, 0f, 1f), Math.Clamp(at.Y, 0f, 1f));
    }

    /// <summary>
    /// A map with pins the player picks from. Nothing is drawn: it keeps the map, the pins, what is
    /// explored, the camera and the selection, and reports picks through OnSelect.
    /// </summary>
    public sealed class KitMapView : MonoBehaviour, IDisposable
    {
        /// <summary>How far a full stick moves the camera per second, in map widths at zoom 1.</summary>
        private const float PanSpeed = 0.5f;

        private List<KitMapPin> pins = new List<KitMapPin>();
        private Func<KitVector, bool> explored;

        public Action<int> OnSelect { get; set; }
        public bool ShowLabels { get; set; } = true;
        public KitMapCamera Camera { get; } = new KitMapCamera();
        public Material MapMaterial { get; private set; }
        public Texture2D Map { get; private set; }
        public Texture2D Fog { get; private set; }
        public IReadOnlyList<KitMapPin> Pins => pins;
        /// <summary>The selected pin's index, or -1.</summary>
        public int Selected { get; private set; } = -1;

        public static KitMapView Create(RectTransform parent, string name, Vector2 at, Vector2 size)
        {
            if (parent == null || !CrucibleUiPlugin.Active)
                return null;
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            KitUnity.Place(rect, at, size);
            return go.AddComponent<KitMapView>();
        }

        public void SetMapMaterial(Material material) => MapMaterial = material;

        public void SetMap(Texture2D map, Texture2D fog)
        {
            Map = map;
            Fog = fog;
        }

        public void SetPins(IReadOnlyList<KitMapPin> next)
        {
            pins = next != null ? next.ToList() : new List<KitMapPin>();
            if (Selected >= pins.Count)
                Selected = -1;
        }

        /// <summary>With a test, pins on unexplored ground are hidden unless they always show.</summary>
        public void SetExplored(Func<KitVector, bool> isExplored) => explored = isExplored;

        /// <summary>Whether the pin shows (and can be picked).</summary>
        public bool Visible(int index)
        {
            if (index < 0 || index >= pins.Count)
                return false;
            KitMapPin pin = pins[index];
            return pin.AlwaysShow || explored == null || explored(KitUnity.Vector(pin.At));
        }

        /// <summary>Marks a pin selected (-1 for none), and centres the camera on it when asked; reports nothing.</summary>
        public void Select(int index, bool centre)
        {
            Selected = index >= 0 && index < pins.Count ? index : -1;
            if (centre && Selected >= 0)
                Camera.CenterOn(KitUnity.Vector(pins[Selected].At));
        }

        public void MovePin(int index, Vector2 at, float rotationDegrees)
        {
            if (index < 0 || index >= pins.Count)
                return;
            pins[index].At = at;
            pins[index].Rotation = rotationDegrees;
        }

        /// <summary>The player's click on a pin: a visible pin is selected and reported.</summary>
        public bool Pick(int index)
        {
            if (!Visible(index))
                return false;
            Select(index, false);
            OnSelect?.Invoke(index);
            return true;
        }

        /// <summary>
        /// A pad frame: the stick pans, the zoom axis zooms, and select picks the visible pin
        /// nearest the centre.
        /// </summary>
        public void Pad(Vector2 stick, float zoomAxis, bool select, float deltaTime)
        {
            float step = PanSpeed * deltaTime / Camera.Zoom;
            Camera.CenterOn(new KitVector(Camera.Centre.X + stick.x * step, Camera.Centre.Y + stick.y * step));
            Camera.SetZoom(Camera.Zoom * (1f + zoomAxis * deltaTime));
            if (!select)
                return;
            int nearest = Enumerable.Range(0, pins.Count).Where(Visible)
                .OrderBy(i => Distance(pins[i].At, Camera.Centre)).DefaultIfEmpty(-1).First();
            if (nearest >= 0)
                Pick(nearest);
        }

        private static float Distance(Vector2 at, KitVector centre)
            => (at - new Vector2(centre.X, centre.Y)).magnitude;

        public void Dispose()
        {
            OnSelect = null;
            if (this != null)
                Destroy(gameObject);
        }
    }
}
