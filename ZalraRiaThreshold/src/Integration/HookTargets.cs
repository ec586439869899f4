/*
 * Describes, as plain strings, the game members Threshold reaches by reflection, and publishes
 * them as one read-only list. The private factories M, F, WM and WF each fix two facts: whether
 * the entry is a method or a field, and whether it is pending or wired. They pass the remaining
 * strings to the internal constructor, whose get-only properties never change afterwards.
 * HookTargets.All builds its whole array once, when the class is first used, and wraps it with
 * Array.AsReadOnly, so callers can read and enumerate it but cannot add, remove or replace
 * entries. No call order is needed: every entry exists before the first read of All, and nothing
 * shown changes the list afterwards.
 */
using System.Collections.Generic;

namespace ZalraRia.Threshold.Integration;

/// <summary>
/// One game member Threshold reaches by reflection, described by name strings so the list can be
/// checked against the game's assembly without loading it.
/// </summary>
public sealed class HookTarget
{
    /// <summary>
    /// Only the factory methods in HookTargets create instances, which keeps every target in the
    /// single published list.
    /// </summary>
    internal HookTarget(string module, string type, string member, HookKind kind, string signature, HookStatus status, string purpose)
    {
        // Each argument is stored exactly as given, with no checks on any of them. An empty or
        // null name is kept, and ToString prints null as nothing, since C# string concatenation
        // treats null as an empty string.
        Module = module;
        // In every shown entry the type is a bare name without namespace. The same name serves
        // several groups: "Player", for example, is listed under Travel, Favorites, Jumps and
        // SeaGates.
        Type = type;
        // Member uses reflection's own spelling rather than the C# syntax. A constructor appears
        // as ".ctor", as in the ZRoutedRpc entry, and a property getter as "get_PortalPrefabHash",
        // as in the Game entry.
        Member = member;
        // Kind is decided by the factory alone: M and WM give Method, while F and WF give Field.
        // ToString chooses between its two formats on this value only.
        Kind = kind;
        // An empty signature marks a method without parameters, so TeleportWorld.GetHoverText with
        // "" prints as "TeleportWorld.GetHoverText()". Generic types keep reflection's arity mark,
        // as in "List`1<ZDO>" for a list with one type argument.
        Signature = signature;
        // Status also comes from the factory: M and F give Pending, while WM and WF give Wired.
        // The pending entries in the list are TeleportWorld.GetText, Game.ConnectPortals,
        // TeleportWorldTrigger.OnTriggerEnter and Piece.GetCreator.
        Status = status;
        // Purpose is free text for readers. Words such as "prefix:" or "postfix:" appear only
        // inside this text, and no property records how a wired method is patched.
        Purpose = purpose;
    }

    /// <summary>
    /// Every property is get-only and is set only in the constructor, so a HookTarget keeps the
    /// values it was built with. Module holds the group name, which is shared by many entries and
    /// does not identify one.
    /// </summary>
    public string Module { get; }
    /// <summary>
    /// Member names repeat across types, so Type is needed to tell entries apart. For example,
    /// m_nview is listed on TeleportWorld, Character and Vagon, and Awake on TeleportWorld,
    /// ZNetScene, ObjectDB and Ship.
    /// </summary>
    public string Type { get; }
    /// <summary>
    /// Member names also repeat within one type: Player.OnDestroy and Game.OnDestroy differ by
    /// Type, and ZNetScene has Awake, Destroy, CreateObject and more as separate entries.
    /// </summary>
    public string Member { get; }
    /// <summary>
    /// Only Method and Field occur, since the four factories produce nothing else. A property is
    /// reached through its accessor method under Method, as get_PortalPrefabHash shows.
    /// </summary>
    public HookKind Kind { get; }
    // Parameter types for a method, value type for a field.
    public string Signature { get; }
    /// <summary>
    /// Pending and Wired are the only two values the factories set, so a consumer that patches
    /// entries can filter the list on this property alone.
    /// </summary>
    public HookStatus Status { get; }
    /// <summary>
    /// ToString leaves both Purpose and Module out and names the member only. For example,
    /// Character.m_nview prints as "Character.m_nview : ZNetView", whichever group lists it.
    /// </summary>
    public string Purpose { get; }
    /// <summary>
    /// A method prints as Type.Member(parameters) and a field as Type.Member : type, for example
    /// "Inventory.CountItems(String,Int32,Boolean)".
    /// </summary>
    public override string ToString() => Type + "." + Member + (Kind == HookKind.Method ? "(" + Signature + ")" : " : " + Signature);
}

// Reflection targets in the game's assembly. Pending entries are only read; wired
// entries are patched or used.
public static class HookTargets
{
    /// <summary>
    /// M and F build pending targets, which are only read and never patched.
    /// </summary>
    private static HookTarget M(string module, string type, string member, string parameters, string purpose)
        => new(module, type, member, HookKind.Method, parameters, HookStatus.Pending, purpose);

    /// <summary>
    /// For fields, the signature holds the value type in reflection's spelling, such as
    /// "Dictionary`2&lt;ZDOID,ZDO&gt;".
    /// </summary>
    private static HookTarget F(string module, string type, string member, string fieldType, string purpose)
        => new(module, type, member, HookKind.Field, fieldType, HookStatus.Pending, purpose);

    // The same facts, for targets that are wired.
    private static HookTarget WM(string module, string type, string member, string parameters, string purpose)
        => new(module, type, member, HookKind.Method, parameters, HookStatus.Wired, purpose);

    /// <summary>
    /// The names must match the game's members exactly. A misspelled wired target fails when it is
    /// resolved, not at compile time.
    /// </summary>
    private static HookTarget WF(string module, string type, string member, string fieldType, string purpose)
        => new(module, type, member, HookKind.Field, fieldType, HookStatus.Wired, purpose);

    /// <summary>
    /// The first argument is the group the target belongs to, and a target appears under every
    /// group that needs it. Nested types use '/', as in "Minimap/MapMode", and by-ref parameters
    /// end in '&amp;', as in "Single&amp;".
    /// </summary>
    public static IReadOnlyList<HookTarget> All { get; } = System.Array.AsReadOnly(new[]
    {
        WM("Picker", "TeleportWorld", "Interact", "Humanoid,Boolean,Boolean", "prefix: Use keeps the vanilla tag input; the mode cycle key cycles the access mode; the tag edit key on a hub edits its name"),
        WM("Picker", "TeleportWorld", "GetHoverText", "", "postfix: hover lines: hub name, walk in to choose, access mode, hub rename"),
        WM("Picker", "TeleportWorld", "Awake", "", "postfix: register the owner-side RPC for the fields the server decided"),
        M("Picker", "TeleportWorld", "GetText", "", "portal tag"),
        WM("Picker", "TeleportWorld", "SetText", "String", "prefix: a tag change on a Private or Admin portal goes to the server, owner or admin only"),

        WM("Travel", "TeleportWorld", "Teleport", "Player", "prefix: walking into any portal opens the map picker; the map's Return To Hub button goes to the player's home hub"),
        WM("Travel", "TeleportWorld", "HaveTarget", "", "postfix: connected glow for every portal, whose target the map picks"),
        WM("Travel", "TeleportWorld", "TargetFound", "", "postfix: every portal shows its swirl, as Wayfare"),
        WF("Travel", "TeleportWorld", "m_nview", "ZNetView", "the portal's own ZDO: id, tag, mode, owner, hub, facing and tag pair"),
        WF("Travel", "TeleportWorld", "m_exitDistance", "Single", "exit point in front of the target portal"),
        WF("Travel", "TeleportWorld", "m_allowAllItems", "Boolean", "carry rule: the portal walked into decides"),

        WM("Travel", "Player", "TeleportTo", "Vector3,Quaternion,Boolean", "the client teleports to the clicked portal on the game's own path with fade and loading; a true answer starts a quick jump"),
        WM("Travel", "Inventory", "IsTeleportable", "Boolean", "carry rule: the Boolean is allowAllItems; true leaves only the game's hard block"),
        WM("Travel", "Inventory", "CountItems", "String,Int32,Boolean", "fuel count by the item's shared name"),
        WM("Travel", "Inventory", "RemoveItem", "String,Int32,Int32,Boolean", "fuel consumption after the game accepted the teleport"),

        WM("List", "ZDOMan", "GetPortalList", "", "server portal list"),
        WM("List", "ZDOMan", "AddIfPortal", "ZDO,Int32", "Wayfare discovery: move widened prefabs into the portal list"),
        WF("List", "ZDOMan", "m_objectsByID", "Dictionary`2<ZDOID,ZDO>", "Wayfare discovery: reclassify loaded ZDOs"),
        WM("List", "Game", "get_PortalPrefabHash", "", "Wayfare discovery: widen the List<int> property to every TeleportWorld prefab"),
        WM("List", "ZDOMan", "LoadChunks", "String,FileHelpers/FileSource,Version/World", "postfix: reclassify widened portals of a chunked world save"),
        WM("List", "ZDOMan", "Load", "BinaryReader,Version/World", "postfix: reclassify widened portals of a single-file world save"),
        M("List", "Game", "ConnectPortals", "", "vanilla tag pairing, read only, never patched"),

        WM("Map", "Minimap", "IsExplored", "Vector3", "Only Explored Portals (the picker list and the map pane)"),
        WM("Map", "Minimap", "WorldToMapPoint", "Vector3,Single&,Single&", "map pane pin and player arrow positions"),
        WF("Map", "Minimap", "m_mapTexture", "Texture2D", "map pane image, the game's own map at runtime"),
        WF("Map", "Minimap", "m_fogTexture", "Texture2D", "map pane fog of war over unexplored land"),
        WF("Map", "Minimap", "m_largeMarker", "RectTransform", "map pane player arrow sprite, the game's own"),
        WF("Map", "Piece", "m_icon", "Sprite", "map pane portal pin sprite, the portal piece's own icon"),

        WF("Map", "Minimap", "m_pinRootLarge", "RectTransform", "ordinary map pins: Threshold's layer sits beside the game's large-map pin root"),
        WF("Map", "Minimap", "m_mapImageLarge", "RawImage", "ordinary map pins: the large map's view rectangle and size"),
        WF("Map", "Minimap", "m_mode", "Minimap/MapMode", "ordinary map pins: drawn only while the large map is open"),
        WF("Map", "Minimap", "m_icons", "List`1<Minimap/SpriteData>", "ordinary map pins: the game's own map portal pin glyph (PinType.Icon4), as Wayfare's icons"),

        M("Travel", "TeleportWorldTrigger", "OnTriggerEnter", "Collider", "the walk-in trigger; its collider tells when the player stepped out and the picker closes"),

        WF("Favorites", "Player", "m_customData", "Dictionary`2<String,String>", "favorites and the per-world home hub in character data"),
        WM("Favorites", "ZNet", "GetWorldUID", "", "world id of the home hub's character data key"),

        M("Hubs", "Piece", "GetCreator", "", "Hub Editing CreatorOrAdmin"),

        WM("Access", "Piece", "SetCreator", "Int64,PlatformUserID", "prefix and postfix: a portal placed now gets the Default Access Mode"),

        // quick jump
        WM("Jumps", "Player", "UpdateTeleport", "Single", "prefix: Quick Portals hurries the timer of a jump Threshold started"),
        WF("Jumps", "Player", "m_teleporting", "Boolean", "quick jump: the local player is jumping"),
        WF("Jumps", "Player", "m_distantTeleport", "Boolean", "quick jump: a long jump, the only kind hurried"),
        WF("Jumps", "Player", "m_teleportTimer", "Single", "quick jump: the game's jump timer, pushed by JumpRules.Step"),
        WF("Jumps", "Player", "m_teleportFromPos", "Vector3", "quick jump: start of the jump for its map distance"),
        WF("Jumps", "Player", "m_teleportTargetPos", "Vector3", "quick jump: target of the jump and of the area checks"),
        WM("Jumps", "Hud", "UpdateBlackScreen", "Player,Single", "prefix: Screen Only When Loading keeps a jump into a loaded area clear"),
        WF("Jumps", "Hud", "m_loadingScreen", "CanvasGroup", "quick jump screen fade"),
        WF("Jumps", "Hud", "m_haveSetupLoadScreen", "Boolean", "quick jump screen: the game's own fade-out state"),
        WM("Jumps", "ZNetScene", "IsAreaReady", "Vector3", "quick jump: the target area is loaded already"),
        WM("Jumps", "ZoneSystem", "Update", "", "postfix: Quick Area Loading loads the land faster during a Threshold jump"),
        WM("Jumps", "ZoneSystem", "CreateLocalZones", "Vector3", "Quick Area Loading: the game's own zone step, called again within a budget"),
        WM("Jumps", "ZoneSystem", "IsActiveAreaLoaded", "", "Quick Area Loading: stop once the area is in"),
        WM("Jumps", "ZNetScene", "CreateDestroyObjects", "", "postfix: Quick Area Loading creates more listed objects during a Threshold jump"),
        WM("Jumps", "ZNetScene", "CreateObject", "ZDO", "Quick Area Loading: the game's own object creation"),
        WM("Jumps", "ZNetScene", "ZDOCompare", "ZDO,ZDO", "Quick Area Loading: the game's own creation order"),
        WF("Jumps", "ZNetScene", "m_tempCurrentObjects", "List`1<ZDO>", "Quick Area Loading: the objects the game has just listed"),

        // sea gates
        WM("SeaGates", "ZRoutedRpc", ".ctor", "Boolean", "postfix: the sea gate list, grant and crew jump calls for every session"),
        WM("SeaGates", "ZNetScene", "Awake", "", "postfix: the Sea Gate Pillar prefab joins the scene"),
        WM("SeaGates", "ObjectDB", "Awake", "", "postfix: the pillar's recipe and its place in the hammer"),
        WM("SeaGates", "Player", "UpdatePlacementGhost", "Boolean", "postfix: a pillar ghost deeper than 2 m under water is invalid"),
        WM("SeaGates", "Player", "TryPlacePiece", "Piece", "postfix: say why a pillar was refused"),
        WM("SeaGates", "ZNetScene", "Destroy", "GameObject", "prefix: a pillar destroyed for real unpairs its partner"),
        WM("SeaGates", "Game", "OnDestroy", "", "postfix: a world unload drops grants and gate surfaces"),
        WM("SeaGates", "Ship", "Awake", "", "postfix: the ship's landed and pick calls, the ship list"),
        WM("SeaGates", "Ship", "CustomFixedUpdate", "Single", "prefix: a ship stopped by a gate stays still"),
        WM("SeaGates", "WearNTear", "ApplyDamage", "Single,HitData", "prefix: a stopped or protected ship takes no damage"),
        WM("SeaGates", "Player", "OnDeath", "", "prefix: death ends a crew hold"),
        WM("SeaGates", "Player", "OnDestroy", "", "prefix: logout ends a crew hold"),
        WM("SeaGates", "PlayerProfile", "SaveLogoutPoint", "", "postfix: a player held mid-jump logs out beside the destination gate"),
        WM("SeaGates", "Character", "RPC_Damage", "Int64,HitData", "prefix: no damage for a few seconds after a sea gate landing"),
        WM("SeaGates", "Character", "ApplyDamage", "HitData,Boolean,Boolean,HitData/DamageModifier", "prefix: no damage ticks after a sea gate landing"),

        // Teleport Listed Items
        WM("Travel", "Inventory", "GetAllItems", "", "Teleport Listed Items: the restricted items carried, by prefab name"),
        WM("Tames", "Character", "GetAllCharacters", "", "Bring Tames: creatures near the traveler"),
        WM("Tames", "MonsterAI", "GetFollowTarget", "", "Bring Tames: the game's follow command targets the traveler"),
        WM("Tames", "ZDOMan", "GetSessionID", "", "Bring Tames: this client takes ownership of the creatures it moves"),
        WM("Tames", "ZDO", "SetOwner", "Int64", "Bring Tames: ownership before the move"),
        WM("Tames", "ZDO", "SetPosition", "Vector3", "Bring Tames: the creature's new place; an unloaded one is rebuilt there by streaming"),
        WM("Tames", "ZNetScene", "FindInstance", "ZDO", "Bring Tames: a creature still loaded after a short jump is moved directly"),
        WM("Arrival", "MonsterAI", "UpdateTarget", "Humanoid,Single,Boolean&,Boolean&", "postfix: Arrival Protection Seconds, creatures drop a player who has just come through a portal"),
        WF("Arrival", "MonsterAI", "m_targetCreature", "Character", "Arrival Protection Seconds: the creature's current target"),
        WF("Arrival", "Character", "m_nview", "ZNetView", "Arrival Protection Seconds: the player's ZDO carries the protection end time"),
        WM("Map", "Minimap", "InTextInput", "", "Portal Pins Key: no toggle while a map pin name is typed"),
        WF("Carts", "Vagon", "m_instances", "List`1<Vagon>", "Bring Carts: the loaded carts, to find the one the traveler pulls"),
        WM("Carts", "Vagon", "IsAttached", "Character", "Bring Carts: the cart is pulled by the traveler"),
        WM("Carts", "Vagon", "Detach", "", "Bring Carts: the cart is let go before it is moved"),
        WF("Carts", "Vagon", "m_container", "Container", "Bring Carts: the cart's box and load"),
        WF("Carts", "Vagon", "m_nview", "ZNetView", "Bring Carts: the cart's ZDO, which holds its load and is moved whole"),
        WM("Carts", "Vagon", "RPC_RequestOwn", "Int64", "prefix: Bring Carts, nobody takes over a cart while it travels"),
        WM("Carts", "Container", "GetInventory", "", "Bring Carts: the cart's load, checked with the carry rule"),
        WM("Carts", "Container", "IsInUse", "", "Bring Carts: a cart whose box is open stays"),
        WM("Carts", "Container", "RPC_RequestOpen", "Int64,Int64", "prefix: Bring Carts, nobody opens a cart's box while it travels"),
        WM("Carts", "ZDO", "SetRotation", "Quaternion", "Bring Carts: the cart faces the destination's way"),
        WM("Carts", "ZDO", "HasOwner", "", "Bring Carts: a cart another player took over is left alone"),
    });
}
