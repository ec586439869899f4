using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using ZalraRia.Threshold.Config;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Two pillars open a portal for ships: the entry points the plug-in drives.</summary>
public static class SeaGates
{
    private const string HammerName = "Hammer";

    private static GameObject prefab;
    private static string pricedWith;
    private static bool placedOn;

    /// <summary>
    /// Applies the folder's patch classes and the hooks of the pillar, the ships and the crew.
    /// Each hook asks whether sea gates are on, so turning them on later needs no new patches. The
    /// jump shield's two Character patches also guard portal arrivals, whatever sea gates are set to.
    /// </summary>
    public static void Patch(Harmony harmony)
    {
        foreach (Type patch in new[]
                 {
                     typeof(JumpProtectionHitPatch), typeof(JumpProtectionDamagePatch), typeof(ShipJumpAwakePatch),
                     typeof(PillarGhostPatch), typeof(SeaGateFootingPlacePatch), typeof(SeaGateGrantTeardownPatch),
                     typeof(SeaGateRpcPatch),
                 })
            harmony.CreateClassProcessor(patch).Patch();
        harmony.Patch(AccessTools.Method(typeof(ZNetScene), "Awake"),
            postfix: new HarmonyMethod(typeof(SeaGates), nameof(Sync)));
        harmony.Patch(AccessTools.Method(typeof(ObjectDB), "Awake"),
            postfix: new HarmonyMethod(typeof(SeaGates), nameof(Sync)));
        harmony.Patch(AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Destroy), [typeof(GameObject)]),
            prefix: new HarmonyMethod(typeof(SeaGates), nameof(BeforeDestroy)));
        harmony.Patch(AccessTools.Method(typeof(Ship), nameof(Ship.CustomFixedUpdate), [typeof(float)]),
            prefix: new HarmonyMethod(typeof(ShipFreeze), nameof(ShipFreeze.BeforeFixedUpdate)));
        harmony.Patch(AccessTools.Method(typeof(WearNTear), nameof(WearNTear.ApplyDamage), [typeof(float), typeof(HitData)]),
            prefix: new HarmonyMethod(typeof(ShipFreeze), nameof(ShipFreeze.BeforeDamage)));
        harmony.Patch(AccessTools.Method(typeof(Player), "OnDeath"),
            prefix: new HarmonyMethod(typeof(SeaGates), nameof(BeforeGone)));
        harmony.Patch(AccessTools.Method(typeof(Player), "OnDestroy"),
            prefix: new HarmonyMethod(typeof(SeaGates), nameof(BeforeGone)));
        harmony.Patch(AccessTools.Method(typeof(PlayerProfile), nameof(PlayerProfile.SaveLogoutPoint)),
            postfix: new HarmonyMethod(typeof(SeaGates), nameof(AfterSaveLogoutPoint)));
    }

    private static readonly Dictionary<Ship, Vector3> sailed = new();

    /// <summary>
    /// Every frame: the calls are registered, and the pillar follows the setting and its recipe
    /// (a new scene or item list gets it through their Awake hooks).
    /// </summary>
    public static void Tick()
    {
        bool on = SeaGateConfig.On;
        if (on != placedOn || on && SeaGateConfig.PillarRecipe.Value != pricedWith)
            Sync();
        SeaGateIndex.EnsureRegistered();
        SeaGateGrant.EnsureRegistered();
        CrewJump.EnsureRegistered();
        if (SeaGateConfig.On)
            Sail();
    }

    /// <summary>
    /// On each ship's owner: a ship that moved between a gate's pillars stops there and waits for
    /// the helmsman's choice; a ship the jump moved settles if its crew never came aboard, and a
    /// frozen one no crew member reached within Crew Wait Seconds goes without them.
    /// </summary>
    private static void Sail()
    {
        foreach (Ship ship in JumpShips.Live)
        {
            ZNetView view = ship.m_nview;
            if (view == null || !view.IsValid() || !view.IsOwner())
                continue;
            ZDO zdo = view.GetZDO();
            Vector3 now = ship.transform.position;
            JumpState state = SeaGateFields.GetState(zdo);
            if (state is JumpState.Frozen or JumpState.Moved && zdo.GetLong(SeaGateFields.ShieldKey, 0L) <= SeaGateFields.Now)
            {
                if (state == JumpState.Moved || ShipJump.Move(ship, zdo))
                    ShipJump.Settle(zdo);
            }
            else if (state is JumpState.None or JumpState.Settled && sailed.TryGetValue(ship, out Vector3 before) && before != now)
            {
                // A gate's anchor stands no farther from its line than the widest gate allowed.
                ZDO gate = SeaGatePillar.Near(now, (float)ThresholdSettings.SeaGates.MaxGateWidth.Maximum)
                    .Where(SeaGatePillar.IsAnchor).FirstOrDefault(a => SeaGatePillar.Geometry(a).Crossed(before, now));
                if (gate != null)
                    Stop(zdo, gate.GetLong(SeaGatePillar.GateKey, 0L));
            }
            sailed[ship] = ship.transform.position;
        }
    }

    // The ship stops in the gate with a new stop id; the freeze holds it where its ZDO is.
    private static void Stop(ZDO zdo, long gate)
    {
        zdo.Set(SeaGateFields.StopKey, zdo.GetInt(SeaGateFields.StopKey) + 1);
        zdo.Set(SeaGateFields.StopGateKey, gate);
        zdo.Set(SeaGateFields.StateKey, (int)JumpState.Choosing);
        SeaGateLog.LogInfo("a ship stopped at gate " + gate);
    }

    private static void BeforeGone(Player __instance)
    {
        if (__instance != null && __instance == Player.m_localPlayer)
            CrewHold.End();
    }

    /// <summary>A player held mid-jump logs out beside the destination gate.</summary>
    private static void AfterSaveLogoutPoint(PlayerProfile __instance)
    {
        if (CrewHold.Holding)
            __instance.m_logoutPoint = CrewHold.Ashore;
    }

    public static void Reset()
    {
        JumpProtection.Clear();
        SeaGateGrant.Clear();
        SeaGateIndex.Clear();
        CrewHold.Clear();
        CrewJump.Clear();
        ShipFreeze.Clear();
        sailed.Clear();
        SeaGateFooting.Forget();
        Place(false);
        prefab = null;
        pricedWith = null;
    }

    /// <summary>The pillar is in the scene and the hammer only while sea gates are on.</summary>
    private static void Sync()
    {
        try
        {
            Place(SeaGateConfig.On);
        }
        catch (Exception exception)
        {
            SeaGateLog.LogError("the pillar could not be added: " + exception.GetType().Name + ": " + exception.Message);
        }
    }

    private static void Place(bool on)
    {
        placedOn = on;
        List<GameObject> scene = ZNetScene.instance != null ? ZNetScene.instance.m_prefabs : null;
        List<GameObject> hammer = Hammer();
        if (!on)
        {
            if (prefab == null)
                return;
            scene?.Remove(prefab);
            hammer?.Remove(prefab);
            return;
        }
        prefab ??= Build();
        if (scene != null && !scene.Contains(prefab))
            scene.Add(prefab);
        if (hammer != null && !hammer.Contains(prefab))
            hammer.Add(prefab);
        string recipe = SeaGateConfig.PillarRecipe.Value;
        if (recipe != pricedWith && ObjectDB.instance != null)
        {
            prefab.GetComponent<Piece>().m_resources = Price(recipe);
            pricedWith = recipe;
        }
    }

    // The pieces the hammer builds.
    private static List<GameObject> Hammer()
    {
        GameObject item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(HammerName) : null;
        ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
        PieceTable table = drop != null ? drop.m_itemData.m_shared.m_buildPieces : null;
        return table != null ? table.m_pieces : null;
    }

    // The Sea Gate Pillar prefab: a piece with a network view, as the scene copies it.
    private static GameObject Build()
    {
        ZNetView.m_forceDisableInit = true;
        try
        {
            var made = new GameObject(SeaGatePillar.PrefabName);
            made.AddComponent<ZNetView>();
            Piece piece = made.AddComponent<Piece>();
            piece.m_name = SeaGateWords.Pillar;
            piece.m_description = SeaGateWords.PillarDescription;
            made.AddComponent<SeaGatePillar>();
            return made;
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
    }

    /// <summary>"Item:Amount" pairs; an item the game does not know is left out.</summary>
    private static Piece.Requirement[] Price(string recipe)
    {
        return (recipe ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split(':'))
            .Where(parts => parts.Length == 2 && int.TryParse(parts[1].Trim(), out int n) && n > 0)
            .Select(parts => (Item: ObjectDB.instance.GetItemPrefab(parts[0].Trim()), Amount: int.Parse(parts[1].Trim())))
            .Where(p => p.Item != null && p.Item.GetComponent<ItemDrop>() != null)
            .Select(p => new Piece.Requirement { m_resItem = p.Item.GetComponent<ItemDrop>(), m_amount = p.Amount })
            .ToArray();
    }

    private static void BeforeDestroy(GameObject go)
    {
        try
        {
            SeaGatePillar.Destroyed(go);
        }
        catch (Exception exception)
        {
            SeaGateLog.LogWarning("unpairing failed: " + exception.GetType().Name);
        }
    }
}
