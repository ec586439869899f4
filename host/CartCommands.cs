using System;
using System.Linq;
using UnityEngine;

namespace ZalraRia.Threshold.Host;

// What comes along on a trip (a cart the player pulls, tames that follow), creatures that fight, and how a jump runs.
public sealed partial class HostSession
{
    // The game's loading screen: hidden until a far jump fades it in.
    private static void LoadingScreen(Hud hud)
    {
        hud.m_loadingScreen = new GameObject("LoadingScreen").AddComponent<CanvasGroup>();
        hud.m_loadingScreen.alpha = 0f;
        hud.m_loadingScreen.gameObject.SetActive(false);
    }

    // Builds a cart behind the player and takes hold of its shafts.
    [HostCommand("cart", "")]
    private void Cart(string[] args)
    {
        Vector3 behind = Player.transform.position - Player.transform.rotation * new Vector3(0f, 0f, 2f);
        Vagon cart = SpawnFrom(ScenePrefab("Cart", typeof(Vagon), typeof(Container), typeof(Rigidbody)), behind).GetComponent<Vagon>();
        cart.Interact(Player, false, false);
        Console.WriteLine(cart.IsAttached(Player) ? "pulling a cart" : "the cart stays where it is");
    }

    // Puts items into the cart's load (the pulled cart, else the nearest).
    [HostCommand("load", "<item> <amount>")]
    private void Load(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[1], out int amount) || amount <= 0)
            throw new ArgumentException("an item and an amount are needed");
        Inventory load = NearestCart().m_container.GetInventory();
        load.AddItem(ObjectDB.instance.GetItemPrefab(args[0]) ?? Item(args[0]), amount);
        Console.WriteLine("cart load: " + Contents(load));
    }

    // Uses the cart's load: asks its owner to open it.
    [HostCommand("open", "")]
    private void Open(string[] args)
    {
        NearestCart().m_container.Interact(Player, false, false);
        Frames(1);
        Console.WriteLine(InventoryGui.IsVisible() ? "the cart is open" : "the cart stays shut");
    }

    // Uses the cart's shafts: lets go of it, or asks its owner for it.
    [HostCommand("pull", "")]
    private void Pull(string[] args)
    {
        Vagon cart = NearestCart();
        cart.Interact(Player, false, false);
        Frames(1);
        Console.WriteLine(cart.IsAttached(Player) ? "pulling the cart" : "not pulling the cart");
    }

    // A tamed creature told to follow the player.
    [HostCommand("tame", "<creature> <x> <z>")]
    private void Tame(string[] args)
    {
        MonsterAI creature = Creature(args, tamed: true);
        creature.SetFollowTarget(Player.gameObject);
        Frames(1);
    }

    // A wild creature: it targets the nearest player it sees.
    [HostCommand("enemy", "<creature> <x> <z>")]
    private void Enemy(string[] args)
    {
        Creature(args, tamed: false);
        Frames(1);
    }

    // A hit on the player, as a creature's attack lands.
    [HostCommand("hit", "<damage>")]
    private void Hit(string[] args)
    {
        if (args.Length < 1)
            throw new ArgumentException("an amount of damage is needed");
        float before = Player.m_health;
        Player.Damage(new HitData { m_damage = Number(args[0]) });
        Console.WriteLine(FormattableString.Invariant($"player health {Player.m_health:0.#} (took {before - Player.m_health:0.#})"));
    }

    // Runs frames until the player's jump ends, and says how long that took and what the screen did.
    [HostCommand("arrive", "")]
    private void Arrive(string[] args)
    {
        if (!Player.IsTeleporting())
        {
            Console.WriteLine("the player is not on a jump");
            return;
        }
        CanvasGroup screen = Hud.instance.m_loadingScreen;
        float darkest = screen.gameObject.activeSelf ? screen.alpha : 0f, took = 0f;
        while (Player.IsTeleporting() && took < 60f)
        {
            Frames(1);
            took += FrameSeconds;
            darkest = Math.Max(darkest, screen.gameObject.activeSelf ? screen.alpha : 0f);
        }
        Console.WriteLine(FormattableString.Invariant($"landed {took:0.##} s later; the screen ") +
                          (darkest >= 1f ? "went black" : darkest > 0f ? "dimmed" : "stayed clear") + "; the land around " +
                          (ZoneSystem.instance.IsActiveAreaLoaded() ? "was loaded" : "was still loading"));
        Frames(1);
    }

    // The carts and creatures, for show.
    private void ShowAround()
    {
        foreach (Vagon cart in Vagon.m_instances.Where(c => c != null && c.m_nview != null && c.m_nview.IsValid()))
            Console.WriteLine("cart at " + Spot(cart.transform.position) + (cart.IsAttached(Player) ? ", pulled" : "") +
                              ", load: " + Contents(cart.m_container.GetInventory()));
        foreach (MonsterAI creature in Character.GetAllCharacters().Where(c => c != null && !c.IsPlayer())
                     .Select(c => c.GetComponent<MonsterAI>()).Where(ai => ai != null))
            Console.WriteLine(creature.name + " at " + Spot(creature.transform.position) +
                              (creature.m_character.IsTamed() ? ", tame" : "") +
                              (creature.GetFollowTarget() == Player.gameObject ? ", following the player" : "") +
                              (creature.m_targetCreature != null ? ", targets the player" : ""));
    }

    private Vagon NearestCart() =>
        Vagon.m_instances.Where(c => c != null && c.m_nview != null && c.m_nview.IsValid())
            .OrderBy(c => c.IsAttached(Player) ? 0 : 1)
            .ThenBy(c => Utils.DistanceSqr(c.transform.position, Player.transform.position))
            .FirstOrDefault() ?? throw new ArgumentException("there is no cart");

    private MonsterAI Creature(string[] args, bool tamed)
    {
        if (args.Length < 3)
            throw new ArgumentException("a creature and a place are needed");
        GameObject prefab = ScenePrefab(args[0], typeof(Humanoid), typeof(MonsterAI), typeof(Rigidbody));
        MonsterAI creature = SpawnFrom(prefab, new Vector3(Number(args[1]), 0f, Number(args[2])),
            zdo => zdo.Set(ZDOVars.s_tamed, tamed)).GetComponent<MonsterAI>();
        Console.WriteLine((tamed ? "tame " : "wild ") + args[0] + " at " + args[1] + " " + args[2]);
        return creature;
    }

    // A new object built from a prefab at a place, as the game spawns one.
    private static GameObject SpawnFrom(GameObject prefab, Vector3 at, Action<ZDO> setup = null)
    {
        var zdo = ZDOMan.instance.CreateNewZDO(at, prefab.name.GetStableHashCode());
        setup?.Invoke(zdo);
        return ZNetScene.instance.CreateObject(zdo);
    }

    // The scene's prefab of that name; one is made for a name the scene does not know yet. As the game's
    // prefabs, it never wakes itself: only the copies built from it do.
    private static GameObject ScenePrefab(string name, params Type[] parts)
    {
        GameObject prefab = ZNetScene.instance.GetPrefab(name);
        if (prefab != null)
            return prefab;
        prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<ZNetView>();
        foreach (Type part in parts)
            prefab.AddComponent(part);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return prefab;
    }

    private static string Contents(Inventory load) => load.NrOfItems() == 0
        ? "empty"
        : string.Join(", ", load.GetAllItems().GroupBy(i => i.m_shared.m_name).Select(g => g.Key + " " + g.Sum(i => i.m_stack)));

    private static string Spot(Vector3 at) => FormattableString.Invariant($"{at.x:0.#} {at.y:0.#} {at.z:0.#}");
}
