// Stand-in for the game's Minimap (global namespace): only the members this plug-in calls.
// Keeps the map mode, the pins and what has been explored. The map texture covers the world square around the
// origin; the large map image shows its uvRect part, the screen's pixels laid over the image from its bottom left.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public enum MapMode
    {
        None,
        Small,
        Large,
    }

    public enum PinType
    {
        Icon0,
        Icon1,
        Icon2,
        Icon3,
        Death,
        Bed,
        Icon4,
        Shout,
        None,
        Boss,
        Player,
    }

    public class SpriteData
    {
        public PinType m_name;
        public Sprite m_icon;
    }

    public class PinData
    {
        public string m_name = "";
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
    }

    public static Minimap instance;

    public MapMode m_mode = MapMode.Small;
    public RawImage m_mapImageLarge;
    public RectTransform m_pinRootLarge;
    public RectTransform m_largeMarker;
    public Texture2D m_mapTexture;
    public Texture2D m_fogTexture;
    public List<SpriteData> m_icons = new();
    public readonly List<PinData> m_pins = new();

    public int m_textureSize = 256;
    public float m_pixelSize = 64f;
    public float m_exploreRadius = 100f;
    public float m_removeRadius = 128f;
    public float m_largeZoom = 1f;
    public PinType m_selectedType = PinType.Icon0;

    // The new pin whose name is being typed.
    public PinData m_namePin;

    private readonly HashSet<(int, int)> m_explored = new();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Update()
    {
        if (Player.m_localPlayer != null)
            Explore(Player.m_localPlayer.transform.position, m_exploreRadius);
    }

    public float PinInteractRadius => m_removeRadius * m_largeZoom;

    public static bool InTextInput() => instance != null && instance.m_namePin != null;

    public void SetMapMode(MapMode mode) => m_mode = mode;

    // Opens the large map centred on the point.
    public void ShowPointOnMap(Vector3 point)
    {
        SetMapMode(MapMode.Large);
        if (m_mapImageLarge == null)
            return;
        WorldToMapPoint(point, out float mx, out float my);
        var view = m_mapImageLarge.uvRect;
        m_mapImageLarge.uvRect = new Rect(mx - view.width / 2f, my - view.height / 2f, view.width, view.height);
    }

    // Texture coordinates 0..1 from the bottom left of the map.
    public void WorldToMapPoint(Vector3 p, out float mx, out float my)
    {
        float size = m_textureSize * m_pixelSize;
        mx = p.x / size + 0.5f;
        my = p.z / size + 0.5f;
    }

    private Vector3 MapPointToWorld(float mx, float my)
    {
        float size = m_textureSize * m_pixelSize;
        return new Vector3((mx - 0.5f) * size, 0f, (my - 0.5f) * size);
    }

    public Vector3 ScreenToWorldPoint(Vector3 mousePos)
    {
        if (m_mapImageLarge == null)
            return MapPointToWorld(0.5f, 0.5f);
        var rect = m_mapImageLarge.rectTransform.rect;
        var view = m_mapImageLarge.uvRect;
        return MapPointToWorld(view.xMin + mousePos.x / rect.width * view.width, view.yMin + mousePos.y / rect.height * view.height);
    }

    private (int, int) Pixel(Vector3 worldPos)
    {
        WorldToMapPoint(worldPos, out float mx, out float my);
        return ((int)MathF.Floor(mx * m_textureSize), (int)MathF.Floor(my * m_textureSize));
    }

    // Marks the map pixels within the radius of the point as explored.
    public void Explore(Vector3 p, float radius)
    {
        int reach = (int)MathF.Ceiling(radius / m_pixelSize);
        var (cx, cy) = Pixel(p);
        for (int y = cy - reach; y <= cy + reach; y++)
            for (int x = cx - reach; x <= cx + reach; x++)
                if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= reach * reach)
                    m_explored.Add((x, y));
    }

    public bool IsExplored(Vector3 worldPos) => m_explored.Contains(Pixel(worldPos));

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L)
    {
        var pin = new PinData { m_pos = pos, m_type = type, m_name = name ?? "", m_save = save, m_checked = isChecked, m_ownerID = ownerID };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
        if (m_namePin == pin)
            m_namePin = null;
    }

    // The nearest pin within the radius of the point (on the ground plane), or null.
    public PinData GetClosestPin(Vector3 pos, float radius)
    {
        PinData closest = null;
        float best = radius * radius;
        foreach (var pin in m_pins)
        {
            float dx = pin.m_pos.x - pos.x, dz = pin.m_pos.z - pos.z;
            if (dx * dx + dz * dz > best)
                continue;
            best = dx * dx + dz * dz;
            closest = pin;
        }
        return closest;
    }

    private PinData PinUnderPointer() => GetClosestPin(ScreenToWorldPoint(ZInput.pointerPosition), PinInteractRadius);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePinUnderPointer()
    {
        var pin = PinUnderPointer();
        if (pin == null)
            return false;
        RemovePin(pin);
        return true;
    }

    // Left click on the large map: ticks a pin off, or back on.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapLeftClick()
    {
        var pin = PinUnderPointer();
        if (pin != null)
            pin.m_checked = !pin.m_checked;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapRightClick() => RemovePinUnderPointer();

    // Double click on the large map: a new pin there, whose name is asked for next.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMapDblClick()
    {
        if (m_mode != MapMode.Large)
            return;
        long owner = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        m_namePin = AddPin(ScreenToWorldPoint(ZInput.pointerPosition), m_selectedType, "", true, false, owner);
    }
}
