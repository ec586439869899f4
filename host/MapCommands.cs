using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Map;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Map;

namespace ZalraRia.Threshold.Host;

// The map's part of the player's actions: the large map and what it shows, keys, pad buttons, and
// the pointer on the map's pins and the picker's rows.
public sealed partial class HostSession
{
    // The game's map key: the large map opens, or goes back to the small one.
    [HostCommand("map", "")]
    private void Map(string[] args)
    {
        Minimap map = Minimap.instance ?? throw new ArgumentException("this process has no map");
        map.SetMapMode(map.m_mode == Minimap.MapMode.Large ? Minimap.MapMode.Small : Minimap.MapMode.Large);
        Frames(1);
        ShowMap();
    }

    // Holds the shortcut's keys down for one frame, as "P" or "P + LeftControl".
    [HostCommand("key", "<shortcut>")]
    private void Key(string[] args)
    {
        KeyboardShortcut shortcut = KeyboardShortcut.Deserialize(string.Join(" ", args));
        if (shortcut.MainKey == KeyCode.None)
            throw new ArgumentException("no key named " + string.Join(" ", args));
        KeyCode[] keys = shortcut.Modifiers.Append(shortcut.MainKey).ToArray();
        int said = MessageHud.instance != null ? MessageHud.instance.m_topLeftMessages.Count : 0;
        foreach (KeyCode key in keys)
            Input.SetKey(key, true);
        Frames(1);
        foreach (KeyCode key in keys)
            Input.SetKey(key, false);
        foreach (string message in MessageHud.instance?.m_topLeftMessages.Skip(said) ?? Enumerable.Empty<string>())
            Console.WriteLine("message: " + message);
    }

    [HostCommand("pad", "<A|B|X|Y|up|down>")]
    private void Pad(string[] args)
    {
        string name = args.Length > 0 ? args[0] : "";
        if (!Enum.TryParse(name, true, out PadButton button) && !Enum.TryParse("Dpad" + name, true, out button))
            throw new ArgumentException("no pad button " + name);
        MeadworksInput.Press(button);
        Frames(1);
    }

    // The pointer goes onto a picker row (it is not clicked).
    [HostCommand("point", "<text>")]
    private void PointRow(string[] args)
    {
        string label = string.Join(" ", args);
        Button row = Buttons().FirstOrDefault(b => Label(b).IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0)
            ?? throw new ArgumentException("no row shows " + label);
        foreach (IPointerEnterHandler handler in Handlers<IPointerEnterHandler>(row.gameObject))
            handler.OnPointerEnter(new PointerEventData(EventSystem.current));
        Frames(1);
    }

    // The pointer goes onto the portal's place on the large map; prints what lies there.
    [HostCommand("pin", "<portal>")]
    private void Pin(string[] args)
    {
        GameObject pin = PointPin(Portal(args));
        Minimap map = Minimap.instance;
        Console.WriteLine(pin != null ? "pointer on " + Described(pin) : "pointer on the map, off the portal pins");
        Minimap.PinData own = map.GetClosestPin(map.ScreenToWorldPoint(ZInput.pointerPosition), map.PinInteractRadius);
        if (own != null)
            Console.WriteLine("  game pin " + Described(own));
    }

    // Clicks the large map at the portal's place: its portal pin takes the click when it takes clicks,
    // otherwise the game's own map does (a second click in time is the game's double click).
    [HostCommand("pinclick", "<portal> [right] [twice]")]
    private void PinClick(string[] args)
    {
        GameObject pin = PointPin(Portal(args));
        bool right = args.Skip(1).Contains("right", StringComparer.OrdinalIgnoreCase);
        int clicks = args.Skip(1).Contains("twice", StringComparer.OrdinalIgnoreCase) ? 2 : 1;
        Minimap map = Minimap.instance;
        KitMapView pane = Pane();
        for (int click = 0; click < clicks; click++)
        {
            // The pane picks with a single left click.
            if (pane != null)
            {
                int index = PanePin(pane, Portal(args));
                if (right || click > 0 || index < 0 || !pane.Pick(index))
                    throw new ArgumentException("the map pane takes one left click on a pin it shows");
            }
            else if (pin != null && pin.GetComponent<Image>().raycastTarget)
            {
                var data = new PointerEventData(EventSystem.current)
                    { button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left };
                foreach (IPointerClickHandler handler in Handlers<IPointerClickHandler>(pin))
                    handler.OnPointerClick(data);
            }
            else if (right)
                map.OnMapRightClick();
            else if (click == 0)
                map.OnMapLeftClick();
            else
                map.OnMapDblClick();
            Frames(1);
        }
        if (pane == null)
            Console.WriteLine("game pins: " + map.m_pins.Count);
    }

    // The large map, its portal pins (place, colour, label and the side it sits on), the
    // you-are-here mark, the game's own pins, and the picker control the pad is on.
    private void ShowMap()
    {
        Minimap map = Minimap.instance;
        if (map == null)
            return;
        Console.WriteLine("map " + map.m_mode.ToString().ToLowerInvariant());
        if (map.m_mode == Minimap.MapMode.Large)
        {
            List<GameObject> pins = PortalPins().ToList();
            Console.WriteLine("  portal pins: " + pins.Count);
            foreach (GameObject pin in pins)
                Console.WriteLine("  pin " + Described(pin));
            Transform here = PinLayer()?.Find("YouAreHere");
            if (here != null && here.gameObject.activeInHierarchy)
                Console.WriteLine("  here " + At(here) + (here.GetComponent<Image>().enabled ? " with the portal mark" : "")
                    + ": " + here.GetComponentInChildren<TMPro.TMP_Text>().text);
            foreach (Minimap.PinData own in map.m_pins)
                Console.WriteLine("  game pin " + Described(own));
            if (Pane() is KitMapView pane)
            {
                Console.WriteLine(FormattableString.Invariant($"  map pane: {(pane.MapMaterial != null ? "the game's map" : pane.Map != null ? "the map texture" : "plain map")}")
                    + (pane.Fog != null ? " with fog" : "") + FormattableString.Invariant($", zoom {pane.Camera.Zoom:0.##}"));
                foreach (KitMapPin shown in pane.Pins.Where((p, i) => pane.Visible(i)))
                    Console.WriteLine("  pane pin " + (shown.Label.Length == 0 ? "of the player " : pane.ShowLabels ? "\"" + shown.Label + "\" " : "") + Colour(shown.Tint)
                        + (pane.Selected >= 0 && pane.Pins[pane.Selected] == shown ? " (selected)" : ""));
            }
        }
        GameObject focused = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (focused != null && focused.activeInHierarchy)
            Console.WriteLine("focus: " + (focused.GetComponent<Button>() is Button button ? "[" + Label(button) + "]" : focused.name));
    }

    // The map's images as the game has them: the map and fog textures, and the icon table, where
    // Icon4 is the glyph players pick for portals.
    private static Minimap MapImages(Minimap minimap)
    {
        minimap.m_mapTexture = new Texture2D { name = "map" };
        minimap.m_fogTexture = new Texture2D { name = "fog" };
        minimap.m_icons.Add(new Minimap.SpriteData { m_name = Minimap.PinType.Icon4, m_icon = new Sprite { name = "mapicon_portal" } });
        return minimap;
    }

    // The picker's map pane, when one is shown over the large map.
    private static KitMapView Pane()
    {
        Transform frame = Minimap.instance?.m_mapImageLarge?.rectTransform.parent;
        return frame?.GetComponentsInChildren<KitMapView>().FirstOrDefault();
    }

    // The pane's pin at the portal's place on the map, or -1.
    private static int PanePin(KitMapView pane, TeleportWorld portal)
    {
        Minimap.instance.WorldToMapPoint(portal.transform.position, out float mx, out float my);
        for (int i = 0; i < pane.Pins.Count; i++)
            if ((pane.Pins[i].At - new Vector2(mx, my)).magnitude < 1e-5f)
                return i;
        return -1;
    }

    // The plug-in's layer beside the large map's own pins.
    private static Transform PinLayer() => Minimap.instance?.m_pinRootLarge?.parent?.Find(ThresholdMapPins.LayerName);

    private static IEnumerable<GameObject> PortalPins()
    {
        Transform layer = PinLayer();
        if (layer == null || !layer.gameObject.activeInHierarchy)
            yield break;
        for (int i = 0; i < layer.childCount; i++)
        {
            GameObject child = layer.GetChild(i).gameObject;
            if (child.activeSelf && child.GetComponent<ThresholdMapPinClick>() != null)
                yield return child;
        }
    }

    // Puts the pointer on the portal's pin, or on its place on the map when it has none shown;
    // returns the pin.
    private GameObject PointPin(TeleportWorld portal)
    {
        Minimap map = Minimap.instance;
        if (map == null || map.m_mode != Minimap.MapMode.Large || map.m_mapImageLarge == null)
            throw new ArgumentException("the large map is not open");
        ZDOID id = portal.GetComponent<ZNetView>().GetZDO().m_uid;
        GameObject pin = PortalPins().FirstOrDefault(p => p.GetComponent<ThresholdMapPinClick>().Target?.Id.Equals(new PortalId(id.UserID, id.ID)) == true);
        if (pin != null)
        {
            Vector2 at = ((RectTransform)pin.transform).anchoredPosition;
            ZInput.pointerPosition = new Vector3(at.x, at.y, 0f);
            return pin;
        }
        map.WorldToMapPoint(portal.transform.position, out float mx, out float my);
        Rect view = map.m_mapImageLarge.uvRect;
        Rect size = map.m_mapImageLarge.rectTransform.rect;
        if (mx <= view.xMin || mx >= view.xMin + view.width || my <= view.yMin || my >= view.yMin + view.height)
            throw new ArgumentException("the portal is off the shown part of the map");
        ZInput.pointerPosition = new Vector3((mx - view.xMin) / view.width * size.width, (my - view.yMin) / view.height * size.height, 0f);
        return null;
    }

    // The behaviours of the object that take the pointer event, as the event system finds them.
    private static IEnumerable<T> Handlers<T>(GameObject target)
        => target.GetComponentsInChildren<T>().Where(h => ((Component)(object)h).gameObject == target);

    private string Described(GameObject pin)
    {
        PortalEntry target = pin.GetComponent<ThresholdMapPinClick>().Target;
        var label = pin.GetComponentInChildren<TMPro.TMP_Text>();
        var side = (RectTransform)label.transform;
        string where = side.anchorMin.y > 0.9f ? "above" : side.anchorMin.x < 0.1f ? "left" : side.anchorMin.x > 0.9f ? "right" : "below";
        return Named(target) + " " + At(pin.transform) + " " + Colour(pin.GetComponent<Image>().color)
            + (label.text.Length > 0 ? " label \"" + label.text + "\" " + where : " no label")
            + (pin.GetComponent<Image>().raycastTarget ? " (takes clicks)" : "");
    }

    private static string Described(Minimap.PinData pin)
        => FormattableString.Invariant($"\"{pin.m_name}\" at {pin.m_pos.x:0} {pin.m_pos.z:0}") + (pin.m_checked ? " (ticked)" : "");

    // A portal as the player built it: its number in build order.
    private string Named(PortalEntry entry)
    {
        int index = entry == null ? -1 : built.FindIndex(b => b != null
            && b.GetComponent<ZNetView>()?.GetZDO() is ZDO zdo && entry.Id.Equals(new PortalId(zdo.m_uid.UserID, zdo.m_uid.ID)));
        return index >= 0 ? "#" + (index + 1) : "?";
    }

    private static string At(Transform rect)
    {
        Vector2 at = ((RectTransform)rect).anchoredPosition;
        return FormattableString.Invariant($"at {at.x:0} {at.y:0}");
    }

    // The map's tints by name: access modes, stone portals and the return hub.
    private static string Colour(Color colour)
    {
        var names = new (PinColour Tint, string Name)[]
        {
            (MapPinColours.Public, "violet"), (MapPinColours.Private, "blue"), (MapPinColours.Admin, "orange"),
            (MapPinColours.Stone, "grey"), (MapPinColours.ReturnHub, "gold"),
        };
        foreach (var (tint, name) in names)
            if (Math.Abs(tint.R - colour.r) < 0.01f && Math.Abs(tint.G - colour.g) < 0.01f && Math.Abs(tint.B - colour.b) < 0.01f)
                return name;
        return string.Format(CultureInfo.InvariantCulture, "rgb {0:0.##} {1:0.##} {2:0.##}", colour.r, colour.g, colour.b);
    }
}
