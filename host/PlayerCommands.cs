using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Config;
using Plugin = ZalraRia.Threshold.Runtime.Plugin;

namespace ZalraRia.Threshold.Host;

// The player's own actions: building, tagging, walking into portals, the UI, the inventory and the settings.
public sealed partial class HostSession
{
    private readonly List<GameObject> built = new List<GameObject>();

    [HostCommand("build", "<prefab> <x> <z> [tag]")]
    private void Build(string[] args)
    {
        if (args.Length < 3)
            throw new ArgumentException("a prefab and a place are needed");
        GameObject prefab = ZNetScene.instance.GetPrefab(args[0]);
        if (prefab == null || prefab.GetComponent<Piece>() == null)
            throw new ArgumentException("no piece named " + args[0]);
        var ghost = new GameObject(args[0] + "(Clone)");
        ghost.transform.position = new Vector3(Number(args[1]), 0f, Number(args[2]));
        Player.m_placementGhost = ghost;
        bool placed = Player.TryPlacePiece(prefab.GetComponent<Piece>());
        Player.m_placementGhost = null;
        UnityEngine.Object.Destroy(ghost);
        if (!placed)
            return;
        ZDO zdo = ZDOMan.instance.m_objectsByID.Values.Last();
        built.Add(ZNetScene.instance.FindInstance(zdo).gameObject);
        Console.WriteLine(FormattableString.Invariant($"built {args[0]} #{built.Count} at {args[1]} {args[2]}"));
        if (args.Length > 3)
            Tag(new[] { "#" + built.Count, string.Join(" ", args.Skip(3)) });
        Frames(1);
    }

    // The game's tag input: the player uses the portal and types the tag into the text box.
    [HostCommand("tag", "<portal> <text>")]
    private void Tag(string[] args)
    {
        TeleportWorld portal = Portal(args);
        portal.Interact(Player, false, false);
        if (TextInput.IsVisible())
            TextInput.instance.OnEnter(string.Join(" ", args.Skip(1)));
        Frames(1);
    }

    // Walks into the portal: the game teleports the player through it, or the plug-in routes the walk.
    [HostCommand("walk", "<portal>")]
    private void Walk(string[] args)
    {
        TeleportWorld portal = Portal(args);
        Player.transform.position = portal.transform.position;
        portal.Teleport(Player);
        Frames(1);
    }

    [HostCommand("click", "<text>")]
    private void Click(string[] args)
    {
        string label = string.Join(" ", args);
        Button button = Buttons().FirstOrDefault(b => Label(b).IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0);
        if (button == null)
            throw new ArgumentException("no button shows " + label);
        button.onClick.Invoke();
        Frames(1);
    }

    // Types into the focused text field, or the first one shown.
    [HostCommand("type", "<text>")]
    private void Type(string[] args)
    {
        var fields = (KitCanvas.Root == null ? new KitTextField[0] : KitCanvas.Root.GetComponentsInChildren<KitTextField>())
            .Concat(MapPanels().SelectMany(p => p.GetComponentsInChildren<KitTextField>())).ToArray();
        GameObject focused = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        KitTextField field = fields.FirstOrDefault(f => f.gameObject == focused) ?? fields.FirstOrDefault();
        if (field == null)
            throw new ArgumentException("no text field is shown");
        field.Text = string.Join(" ", args);
        Frames(1);
    }

    [HostCommand("give", "<item> <amount>")]
    private void Give(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[1], out int amount))
            throw new ArgumentException("an item and an amount are needed");
        GameObject item = ObjectDB.instance.GetItemPrefab(args[0]) ?? Item(args[0]);
        if (amount > 0)
            Player.GetInventory().AddItem(item, amount);
        else
            Player.GetInventory().RemoveItem(item.GetComponent<ItemDrop>().m_itemData.m_shared.m_name, -amount);
        Console.WriteLine("inventory: " + Contents(Player.GetInventory()));
    }

    // As a settings manager would: the value is set on the bound entry, which saves the file.
    [HostCommand("set", "<Section.Key or Key> = <value>")]
    private void Set(string[] args)
    {
        string[] parts = string.Join(" ", args).Split('=', 2);
        if (parts.Length < 2 || Plugin.Settings == null)
            throw new ArgumentException("a setting and a value are needed");
        ThresholdSetting setting = Setting(parts[0].Trim());
        var entry = Plugin.Settings.Entry(setting);
        entry.SetSerializedValue(parts[1].Trim());
        Console.WriteLine(setting.Id + " = " + entry.GetSerializedValue());
        Frames(1);
    }

    // A setting by its Section.Key, its key alone, or its section's name and key (Map.Show Map Labels).
    private static ThresholdSetting Setting(string name) => ThresholdSettings.All.FirstOrDefault(s =>
            string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Id, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(s.Section.Substring(s.Section.IndexOf(" - ", StringComparison.Ordinal) + 3) + "." + s.Key, name, StringComparison.OrdinalIgnoreCase))
        ?? throw new ArgumentException("no setting named " + name);

    [HostCommand("mode", "<Map|TargetTeleport|Default>")]
    private void Mode(string[] args) => Set(new[] { ThresholdSettings.General.TeleportMode.Id, "=" }.Concat(args).ToArray());

    // A portal by its number in build order (#2) or by its tag.
    private TeleportWorld Portal(string[] args)
    {
        if (args.Length == 0)
            throw new ArgumentException("a portal is needed");
        GameObject found = args[0].StartsWith("#")
            ? Built(args)
            : built.FirstOrDefault(b => b != null && b.GetComponent<TeleportWorld>()?.GetText() == args[0]);
        TeleportWorld portal = found != null ? found.GetComponent<TeleportWorld>() : null;
        if (portal == null)
            throw new ArgumentException("no portal " + args[0]);
        return portal;
    }

    // The buttons the player can see: those of the kit's canvas and of the panels on the large map, in the order they are shown.
    private static IEnumerable<Button> Buttons() => (KitCanvas.Root == null
        ? Enumerable.Empty<Button>()
        : KitCanvas.Root.GetComponentsInChildren<Button>()).Concat(MapPanels().SelectMany(p => p.GetComponentsInChildren<Button>()))
        .Where(b => b.interactable);

    private static string Label(Button button) => button.GetComponentInChildren<TMPro.TMP_Text>()?.text ?? "";

    // An item prefab for the inventory; ores and metals may not pass an ordinary portal, as in the game.
    private static GameObject Item(string name)
    {
        var item = new GameObject(name);
        item.SetActive(false);
        var drop = item.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        drop.m_itemData.m_shared.m_teleportable = !new[] { "ore", "copper", "tin", "iron", "silver", "bronze", "blackmetal", "flametal" }
            .Any(w => name.ToLowerInvariant().Contains(w));
        drop.m_itemData.m_dropPrefab = item;
        ObjectDB.instance.m_items.Add(item);
        global::Localization.instance.AddWord("item_" + name.ToLowerInvariant(), name);
        return item;
    }

    private static float Number(string text)
    {
        if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            throw new ArgumentException("not a number: " + text);
        return value;
    }
}
