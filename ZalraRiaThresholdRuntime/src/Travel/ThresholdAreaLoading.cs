using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.Travel;

/// <summary>
/// Dense areas - parked carts and settlements - receive their game-loaded pieces in
/// bounded slices while the player waits behind the loading screen.
/// </summary>
/// <remarks>The slice routine, loaded piece order and creation are game internals
/// (CreateLocalZones, m_tempCurrentObjects, CreateObject, ZDOCompare), reached through
/// resolved refs; the settled read uses ZDOMan's sector lists. The feature turns off
/// for the run if the game's loading members change shape.</remarks>
public static class ThresholdAreaLoading
{
    /// <summary>What one terrain pass may spend, milliseconds.</summary>
    private const double LandBudgetMs = 20d;

    /// <summary>What one object pass may spend, milliseconds.</summary>
    private const double ObjectBudgetMs = 15d;

    /// <summary>How long a sector must hold still before the arrival is settled.</summary>
    private const float QuietSeconds = 0.5f;

    /// <summary>How often the settled read looks, seconds.</summary>
    private const float CheckSeconds = 0.1f;

    /// <summary>
    /// One stopwatch serves both passes; each pass restarts it, so a budget never carries over
    /// between frames.
    /// </summary>
    private static readonly Stopwatch clock = new();
    /// <summary>
    /// Scratch list reused each object pass to avoid allocation; always emptied by the finally
    /// block, even when a pass throws.
    /// </summary>
    private static readonly List<ZDO> pending = new();

    private static bool patched;
    private static Func<ZoneSystem, Vector3, bool>? createLocalZones;
    private static FieldInfo? listed;
    private static Func<ZNetScene, ZDO, GameObject>? create;
    private static Comparison<ZDO>? order;

    /// <summary>
    /// Wraps the game's terrain and piece loaders.
    /// </summary>
    public static void Patch(Harmony harmony)
    {
        // Guards against patching twice; Reset clears it, so a later world patches again through
        // the same Harmony instance.
        if (patched) return;
        patched = true;

        createLocalZones = AccessTools.MethodDelegate<Func<ZoneSystem, Vector3, bool>>(
            AccessTools.Method(typeof(ZoneSystem), "CreateLocalZones"));
        listed = AccessTools.Field(typeof(ZNetScene), "m_tempCurrentObjects");
        create = AccessTools.MethodDelegate<Func<ZNetScene, ZDO, GameObject>>(
            AccessTools.Method(typeof(ZNetScene), "CreateObject"));
        order = AccessTools.MethodDelegate<Comparison<ZDO>>(
            AccessTools.Method(typeof(ZNetScene), "ZDOCompare"));
        harmony.Patch(
            AccessTools.Method(typeof(ZoneSystem), "Update"),
            postfix: new HarmonyMethod(typeof(ThresholdAreaLoading), nameof(AfterZones)));
        harmony.Patch(
            AccessTools.Method(typeof(ZNetScene), "CreateDestroyObjects"),
            postfix: new HarmonyMethod(typeof(ThresholdAreaLoading), nameof(AfterObjects)));
    }

    /// <summary>
    /// Whether the player is behind the curtain of a live jump - the state in which
    /// there is nothing to look at and everything to gain from loading early.
    /// </summary>
    private static bool Busy
    {
        get
        {
            if (ZNet.instance == null || ZNet.instance.IsDedicated() ||
                ZNet.GetConnectionStatus() != ZNet.ConnectionStatus.Connected) return false;

            try { return ThresholdJumps.LoadingBehindScreen(); }
            catch (Exception) { return false; }
        }
    }

    /// <summary>
    /// The terrain sectors follow the reference position one at a time, so behind the
    /// curtain further ones are produced here within the budget rather than on later frames.
    /// </summary>
    private static void AfterZones(ZoneSystem __instance)
    {
        // On a host, terrain waits for generated locations; once the active area is loaded, the
        // game's own pace is enough.
        if (createLocalZones == null || !Busy ||
            (ZNet.instance.IsServer() && !__instance.LocationsGenerated) ||
            __instance.IsActiveAreaLoaded())
        {
            return;
        }

        try
        {
            var reference = ZNet.instance.GetReferencePosition();
            clock.Restart();
            // The empty body is intended: each condition check makes one sector. The loop stops
            // when the budget is spent or the call returns false, and at least one sector is tried
            // per pass.
            do
            {
            } while (clock.Elapsed.TotalMilliseconds < LandBudgetMs && createLocalZones(__instance, reference));
        }
        catch (Exception e) { Off(e); }
    }

    /// <summary>
    /// The loaded pieces are built nearest first, as many as the budget allows per pass.
    /// </summary>
    private static void AfterObjects(ZNetScene __instance)
    {
        // Off nulls only createLocalZones and create, and the null check on create here is what
        // turns this pass off after a failure.
        if (listed == null || create == null || order == null || !Busy ||
            ZoneSystem.instance == null) return;

        try
        {
            // If the field is missing or no longer a List<ZDO>, the pass quietly does nothing
            // rather than failing.
            if (listed.GetValue(__instance) is not List<ZDO> near) return;
            Collect(near, ZNet.instance.GetReferencePosition());
            // The game comparer is expected to sort on m_tempSortValue, which Collect sets to
            // squared distance; squared values keep the same order without a square root, e.g. 9
            // before 16 means 3 m before 4 m.
            pending.Sort(order);
            clock.Restart();
            foreach (var zdo in pending)
            {
                // The budget is checked before each creation, so one creation may run past 15 ms;
                // at least one object is built whenever any are pending.
                if (clock.Elapsed.TotalMilliseconds >= ObjectBudgetMs) break;
                create(__instance, zdo);
            }
        }
        catch (Exception e) { Off(e); }
        finally { pending.Clear(); }
    }

    /// <summary>
    /// The instances not yet created whose sector is loaded and ready for their type,
    /// each given its squared distance to the point for the nearest-first order.
    /// </summary>
    private static void Collect(List<ZDO> near, Vector3 at)
    {
        pending.Clear();
        var zones = ZoneSystem.instance;
        foreach (var zdo in near)
        {
            // Objects already built are skipped so a pass never creates the same instance twice.
            if (!zdo.Created)
            {
                var sector = zdo.GetSector();
                // Both checks must pass; creating an object in a sector that is not ready for its
                // type is left to the game's own timing.
                if (zones.IsZoneLoaded(sector) && zones.IsZoneReadyForType(sector, zdo.Type))
                {
                    zdo.m_tempSortValue = Utils.DistanceSqr(at, zdo.GetPosition());
                    pending.Add(zdo);
                }
            }
        }
    }

    /// <summary>
    /// Whether the objects in the point's sector and its neighbours - their count, ids
    /// and data revisions - have held still for half a second. Looks at most every
    /// tenth of a second; hosts and missing managers count as settled.
    /// </summary>
    public static bool Settled(Vector3 point)
    {
        if (ZNet.instance == null || ZNet.instance.IsServer() || ZDOMan.instance == null) return true;

        var sector = ZoneSystem.GetZone(point);
        // In the same sector, a read within 0.1 s of the last one returns the cached answer;
        // moving to a new sector forces a fresh look.
        if (sector == lastZone && Time.time < nextCheck) return settled;

        nextCheck = Time.time + CheckSeconds;
        settled = Look(sector);
        return settled;
    }

    /// <summary>
    /// One sector of reach around the point: the sector and its neighbours.
    /// </summary>
    private static readonly SimulationDistance around = new(1, 0, false);

    private static Vector2s lastZone;
    /// <summary>
    /// Starts at -1, a count no real read can give, so the first Look always records a baseline and
    /// reports not settled.
    /// </summary>
    private static int lastCount = -1;
    private static long lastIds;
    private static long lastRevisions;
    private static float quietSince;
    private static float nextCheck;
    private static bool settled;

    private static bool Look(Vector2s sector)
    {
        found.Clear();
        ZDOMan.instance.FindSectorObjects(sector, around, found);
        long ids = 0, revisions = 0;
        foreach (var zdo in found)
        {
            // XOR makes the id fingerprint independent of list order; the *31 mixes user id and
            // object id, so swapping them changes the result. Two XORed ids that cancel are
            // possible but rare.
            ids ^= zdo.m_uid.UserID * 31L + zdo.m_uid.ID;
            revisions += zdo.DataRevision;
        }

        int count = found.Count;
        found.Clear();
        // Any change restarts the quiet window, so settling needs at least 0.5 s of unchanged
        // reads, which at 0.1 s spacing is about six equal reads.
        if (sector != lastZone || count != lastCount || ids != lastIds || revisions != lastRevisions)
        {
            lastZone = sector;
            lastCount = count;
            lastIds = ids;
            lastRevisions = revisions;
            quietSince = Time.time;
            return false;
        }

        return Time.time - quietSince >= QuietSeconds;
    }

    private static void Off(Exception e)
    {
        Plugin.Log?.Error("Threshold: Quick Area Loading is off (the game's loading members changed): " +
                          e.GetType().Name + ": " + e.Message);
        // Disables both slicing passes for the rest of the run; Reset does not restore these
        // delegates, but a later Patch resolves them again.
        createLocalZones = null;
        create = null;
    }

    private static readonly List<ZDO> found = new();

    /// <summary>Clears all state when the world unloads.</summary>
    public static void Reset()
    {
        patched = false;
        // Restoring -1 makes the first read in the next world a fresh baseline rather than a match
        // against the old world's sector.
        lastCount = -1;
        settled = false;
        nextCheck = 0;
    }
}
