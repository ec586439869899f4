using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using ZalraRia.Threshold.Runtime.SeaGates;

namespace ZalraRia.Threshold.Host;

// Sea gates: pillars in water of a chosen depth, what a pillar shows and does, the gate list, and ships.
public sealed partial class HostSession
{
    // The hammer and what a pillar costs, as the game's item list has them.
    private static void SeaWorld()
    {
        ZNetScene.instance.m_prefabs.Add(Prefab(ShipPrefab, typeof(Ship), typeof(ShipControlls), typeof(WearNTear)));
        GameObject hammer = Item("Hammer");
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammer.AddComponent<PieceTable>();
        foreach (string material in new[] { "Stone", "FineWood", "GreydwarfEye", "SurtlingCore" })
            Item(material);
    }

    private const string ShipPrefab = "karve";
    private const float ShipSpeed = 5f;

    // A ship on the water, owned by this player's session.
    [HostCommand("ship", "<x> <z>")]
    private void MakeShip(string[] args)
    {
        if (args.Length < 2)
            throw new ArgumentException("a place is needed");
        ZDO zdo = ZDOMan.instance.CreateNewZDO(new Vector3(Number(args[0]), 0f, Number(args[1])), ShipPrefab.GetStableHashCode());
        built.Add(ZNetScene.instance.CreateObject(zdo));
        Console.WriteLine(FormattableString.Invariant($"ship #{built.Count} at {args[0]} {args[1]}"));
        Frames(1);
    }

    // The player steps aboard the nearest ship and takes its helm.
    [HostCommand("helm", "")]
    private void Helm(string[] args)
    {
        Ship ship = Board();
        ship.m_shipControlls.Interact(Player, false, false);
        Console.WriteLine((Player.GetControlledShip() == ship ? "at the helm" : "the helm is taken") + Where(ship));
        Frames(1);
    }

    // The player steps aboard the nearest ship as crew.
    [HostCommand("aboard", "")]
    private void Aboard(string[] args)
    {
        Console.WriteLine("aboard" + Where(Board()));
        Frames(1);
    }

    // The ship the player is aboard sails for the point until it is there or something holds it.
    [HostCommand("sail", "<x> <z>")]
    private void Sail(string[] args)
    {
        Ship ship = Ship.GetLocalShip() ?? throw new ArgumentException("the player is not aboard a ship");
        if (args.Length < 2)
            throw new ArgumentException("a point is needed");
        var to = new Vector3(Number(args[0]), ship.transform.position.y, Number(args[1]));
        for (int frame = 0; frame < 2000; frame++)
        {
            Vector3 at = ship.transform.position;
            float left = Vector3.Distance(at, to);
            if (left < 0.01f)
                break;
            ship.m_velocity = (to - at) * (Math.Min(ShipSpeed * FrameSeconds, left) / left / FrameSeconds);
            Frames(1);
            if (Vector3.Distance(ship.transform.position, at) < 0.001f)
                break;
        }
        ship.m_velocity = Vector3.zero;
        Vector3 end = ship.transform.position;
        Console.WriteLine(FormattableString.Invariant($"ship at {end.x:0.#} {end.z:0.#}"));
    }

    // A hit on the ship the player is aboard (the player's own is "hit").
    [HostCommand("ram", "<damage>")]
    private void Ram(string[] args)
    {
        if (args.Length < 1)
            throw new ArgumentException("an amount of damage is needed");
        Ship ship = Ship.GetLocalShip() ?? throw new ArgumentException("the player is not aboard a ship");
        ship.GetComponent<WearNTear>().ApplyDamage(Number(args[0]), null);
        Console.WriteLine(FormattableString.Invariant($"ship health {ship.m_nview.GetZDO().GetFloat(ZDOVars.s_health, 100f):0.#}"));
    }

    // The game saves where the player stood as they log out.
    [HostCommand("logout", "")]
    private void Logout(string[] args)
    {
        var profile = new PlayerProfile();
        profile.SaveLogoutPoint();
        Console.WriteLine(FormattableString.Invariant($"logout point {profile.m_logoutPoint.x:0.#} {profile.m_logoutPoint.z:0.#}"));
    }

    private static string Where(Ship ship) =>
        FormattableString.Invariant($" of the ship at {ship.transform.position.x:0.#} {ship.transform.position.z:0.#}, facing {ship.transform.rotation.eulerAngles.y:0}");

    private Ship Board()
    {
        Ship ship = built.Where(b => b != null).Select(b => b.GetComponent<Ship>()).Where(s => s != null)
            .OrderBy(s => Vector3.Distance(s.transform.position, Player.transform.position)).FirstOrDefault()
            ?? throw new ArgumentException("no ship is built");
        if (!ship.m_players.Contains(Player))
            ship.m_players.Add(Player);
        Player.transform.position = ship.transform.position;
        return ship;
    }

    // The sea stands this deep over the flat ground, and the pillar is placed there.
    [HostCommand("pillar", "<x> <z> <water depth>")]
    private void Pillar(string[] args)
    {
        if (args.Length < 3)
            throw new ArgumentException("a place and a water depth are needed");
        ZoneSystem.instance.m_waterLevel = ZoneSystem.instance.m_groundHeight + Number(args[2]);
        Build(new[] { SeaGatePillar.PrefabName, args[0], args[1] });
    }

    [HostCommand("hammer", "")]
    private void Hammer(string[] args)
    {
        var table = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        foreach (Piece piece in table.m_pieces.Select(p => p.GetComponent<Piece>()).Where(p => p != null))
            Console.WriteLine(global::Localization.instance.Localize(piece.m_name) + ": " + string.Join(", ",
                piece.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount)));
        if (table.m_pieces.Count == 0)
            Console.WriteLine("the hammer builds nothing of the plug-in's");
    }

    // What the player reads when looking at a built thing.
    [HostCommand("hover", "<#n>")]
    private void Hover(string[] args)
    {
        Console.WriteLine(Thing<Hoverable>(args).GetHoverText());
    }

    // Uses a built thing; with alt, as with the Alt Place key held.
    [HostCommand("use", "<#n> [alt]")]
    private void Use(string[] args)
    {
        Thing<Interactable>(args).Interact(Player, false, args.Skip(1).Any(a => a.Equals("alt", StringComparison.OrdinalIgnoreCase)));
        Frames(1);
    }

    // Answers the game's text box.
    [HostCommand("answer", "<text>")]
    private void Answer(string[] args)
    {
        if (!TextInput.IsVisible())
            throw new ArgumentException("no text box is shown");
        TextInput.instance.OnEnter(string.Join(" ", args));
        Frames(1);
    }

    [HostCommand("destroy", "<#n>")]
    private void Destroy(string[] args)
    {
        ZNetScene.instance.Destroy(Built(args));
        Console.WriteLine("destroyed " + args[0]);
        Frames(1);
    }

    // The player at this computer becomes another one.
    [HostCommand("as", "<player id> <name>")]
    private void As(string[] args)
    {
        if (args.Length < 2 || !long.TryParse(args[0], out long id))
            throw new ArgumentException("a player id and a name are needed");
        Player.SetPlayerID(id, args[1]);
        Console.WriteLine("playing as " + args[1]);
    }

    // The sea gate list as the server sends it to the player at the keyboard (through their connection when
    // they play on a client).
    [HostCommand("gates", "")]
    private void Gates(string[] args)
    {
        if (Connection() != 0)
            ZRoutedRpc.instance.HandleRoutedRPC(Connection(), "threshold.SeaGateListRequest");
        else
            SeaGateIndex.RequestFromServer();
        foreach (SeaGateInfo gate in SeaGateIndex.Gates)
            Console.WriteLine(FormattableString.Invariant($"gate {(gate.Name.Length > 0 ? gate.Name : "(unnamed)")} at {gate.Position.x:0.#} {gate.Position.z:0.#}, {gate.Mode}"));
        if (SeaGateIndex.Gates.Count == 0)
            Console.WriteLine("no sea gates");
    }

    // The keyboard player's pick of a gate by name (0: sail on) for the stopped ship they are aboard, sent
    // from their client as the picker sends it.
    [HostCommand("pick", "<gate name or 0>")]
    private void Pick(string[] args)
    {
        Ship ship = Ship.GetLocalShip() ?? throw new ArgumentException("the player is not aboard a ship");
        string name = string.Join(" ", args);
        long gate = name == "0" ? 0L : SeaGatePillar.Anchors().FirstOrDefault(a => a.GetString(SeaGatePillar.NameKey, "") == name)?.GetLong(SeaGatePillar.GateKey, 0L)
            ?? throw new ArgumentException("no sea gate named " + name);
        ZDO zdo = ship.m_nview.GetZDO();
        ship.m_nview.HandleRoutedRPC(Connection() != 0 ? Connection() : ZRoutedRpc.instance.m_id, "threshold.SeaGatePick",
            new object[] { zdo.GetInt(SeaGateFields.StopKey), gate });
        Frames(1);
    }

    // A built thing by its number in build order (#2).
    private GameObject Built(string[] args)
    {
        if (args.Length == 0 || !args[0].StartsWith("#") || !int.TryParse(args[0].Substring(1), out int n) || n < 1 || n > built.Count || built[n - 1] == null)
            throw new ArgumentException("no built thing " + (args.Length > 0 ? args[0] : ""));
        return built[n - 1];
    }

    // The part of a built thing the command needs.
    private T Thing<T>(string[] args)
    {
        T part = Built(args).GetComponent<T>();
        if (part == null)
            throw new ArgumentException(args[0] + " cannot do that");
        return part;
    }

    private sealed class PeerSocket(string host) : ISocket
    {
        public bool IsConnected() => true;

        public string GetHostName() => host;
    }
}
