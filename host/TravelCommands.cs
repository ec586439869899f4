using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Threshold.Host;

// Travel: the game's large map the picker opens on, portal prefabs as the game has them, and the world's keys.
public sealed partial class HostSession
{
    // A portal as the game builds it: a piece with the portal and the trigger the player walks into.
    private static GameObject PortalPrefab(string name) =>
        Prefab(name, typeof(Piece), typeof(TeleportWorld), typeof(TeleportWorldTrigger), typeof(Collider));

    // The game's large map: a frame holding the map image and the pin root, filled by the map and shown in Large mode.
    private static void LargeMap(Minimap minimap)
    {
        var frame = (RectTransform)new GameObject("map_large", typeof(RectTransform)).transform;
        frame.SetParent(minimap.transform, false);
        frame.sizeDelta = new Vector2(1920f, 1080f);
        var image = new GameObject("map", typeof(RectTransform), typeof(RawImage));
        var pins = new GameObject("pin_root", typeof(RectTransform));
        foreach (var part in new[] { (RectTransform)image.transform, (RectTransform)pins.transform })
        {
            part.SetParent(frame, false);
            part.anchorMin = Vector2.zero;
            part.anchorMax = Vector2.one;
            part.sizeDelta = Vector2.zero;
        }
        minimap.m_mapImageLarge = image.GetComponent<RawImage>();
        minimap.m_pinRootLarge = (RectTransform)pins.transform;
    }

    // The panels laid over the large map while it is shown: its children with a background of their own.
    private static IEnumerable<Transform> MapPanels()
    {
        Minimap map = Minimap.instance;
        if (map == null || map.m_mode != Minimap.MapMode.Large || map.m_mapImageLarge == null)
            yield break;
        Transform frame = map.m_mapImageLarge.rectTransform.parent;
        for (int i = 0; i < frame.childCount; i++)
        {
            Transform child = frame.GetChild(i);
            if (child.gameObject.activeSelf && child.GetComponent<Image>() != null)
                yield return child;
        }
    }

    // The world's keys, as the server's key commands set them: `worldkey NoPortals`, `worldkey activeBosses 1`, `worldkey NoPortals off`.
    [HostCommand("worldkey", "<world key> [value|off]")]
    private void WorldKey(string[] args)
    {
        if (args.Length == 0 || !Enum.TryParse(args[0], true, out GlobalKeys key) || ZoneSystem.instance == null)
            throw new ArgumentException("a world key is needed (" + string.Join(", ", Enum.GetNames<GlobalKeys>()) + ")");
        if (args.Length > 1 && args[1] == "off")
            ZoneSystem.instance.RemoveGlobalKey(key);
        else
            ZoneSystem.instance.SetGlobalKey(key, args.Length > 1 ? Number(args[1]) : 0f);
        Console.WriteLine("world key " + key + (ZoneSystem.instance.GetGlobalKey(key, out float value)
            ? " = " + value.ToString(CultureInfo.InvariantCulture) : " off"));
    }
}
