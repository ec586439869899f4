using System;
using ZalraRia.Threshold.Config;
using HarmonyLib;

namespace ZalraRia.Threshold.Runtime.Travel;

/// <summary>
/// A brief guard cover at arrival: while the player lands, enemies may not pick them
/// as a target.
/// </summary>
/// <remarks>The cover is an expiring instant written to the owner's own copy of the
/// player's data, so every client reads it; enemy target choice drops a protected player.</remarks>
public static class ThresholdArrival
{
    /// <summary>The instance field's name: the protected instant, a game tick count.</summary>
    public const string SafeKeyName = "threshold.arrival.safe";

    private static bool pending;
    private static readonly AccessTools.FieldRef<Character, ZNetView> View =
        AccessTools.FieldRefAccess<Character, ZNetView>("m_nview");
    private static readonly AccessTools.FieldRef<MonsterAI, Character> TargetCreature =
        AccessTools.FieldRefAccess<MonsterAI, Character>("m_targetCreature");

    /// <summary>The instant field's hash, resolved once for every reader.</summary>
    public static readonly int SafeKey = SafeKeyName.GetStableHashCode();

    /// <summary>Whether the local player is arriving and the move has not settled yet.</summary>
    public static bool Pending => pending;

    /// <summary>Hooks the portal entry, the teleport step and enemy target choice.</summary>
    public static void Patch(Harmony harmony)
    {
        harmony.Patch(
            AccessTools.Method(typeof(TeleportWorld), "Teleport", new[] { typeof(Player) }),
            prefix: new HarmonyMethod(typeof(ThresholdArrival), nameof(BeforePortal)),
            postfix: new HarmonyMethod(typeof(ThresholdArrival), nameof(AfterPortal)));
        harmony.Patch(
            AccessTools.Method(typeof(Player), "UpdateTeleport", new[] { typeof(float) }),
            prefix: new HarmonyMethod(typeof(ThresholdArrival), nameof(BeforeStep)),
            postfix: new HarmonyMethod(typeof(ThresholdArrival), nameof(AfterStep)));
        harmony.Patch(
            AccessTools.Method(typeof(MonsterAI), "UpdateTarget",
                new[] { typeof(Humanoid), typeof(float), typeof(bool).MakeByRefType(), typeof(bool).MakeByRefType() }),
            postfix: new HarmonyMethod(typeof(ThresholdArrival), nameof(AfterUpdateTarget)));
    }

    /// <summary>
    /// Marks the start of an arrival so the next successful local move can settle it.
    /// Kept public for direct callers.
    /// </summary>
    public static void Begin(Player player)
    {
        if (player != null && player == Player.m_localPlayer) pending = true;
    }

    private static void BeforePortal(Player player, out bool __state)
    {
        // Records whether this call starts a new move: the local player, not already teleporting
        // before the call.
        __state = player != null && player == Player.m_localPlayer && !player.IsTeleporting();
    }

    private static void AfterPortal(Player player, bool __state)
    {
        // Only a teleport that this call actually started begins an arrival; a refused or
        // already-running teleport does not.
        if (__state && player != null && player.IsTeleporting()) Begin(player);
    }

    /// <summary>
    /// Runs <b>before</b>. Records whether the next step belonged to a live arrival move.
    /// </summary>
    private static void BeforeStep(Player __instance, out bool __state)
    {
        __state = false;
        if (!pending || __instance == null || __instance != Player.m_localPlayer) return;
        // Still moving: AfterStep must see whether this same step finishes the move.
        if (__instance.IsTeleporting()) { __state = true; return; }
        pending = false; // canceled, finished off-screen, or equal source/destination
    }

    /// <summary>Runs <b>after</b>. Settles only if this same step just ended the move.</summary>
    private static void AfterStep(Player __instance, bool __state)
    {
        // Settles only on the step where teleporting went from true (seen before) to false, so
        // protection starts exactly once per arrival.
        if (!__state || __instance == null || __instance.IsTeleporting()) return;

        pending = false;
        try { Arrived(__instance); }
        catch (Exception e) { Plugin.Log?.Warning("Threshold: arrival protection failed: " + e.GetType().Name + ": " + e.Message); }
    }

    private static void Arrived(Player player)
    {
        var settings = Plugin.Settings;
        if (settings == null || !ThresholdModules.Active()) return;
        float seconds = settings.Get<float>(ThresholdSettings.Jumps.ArrivalProtectionSeconds);
        if (seconds <= 0f) return;

        // The shared jump guard, plus a copy on the player's own netview so every client reads it.
        SeaGates.JumpProtection.Start(seconds);
        // Only the owner may write the player's ZDO; other clients read the value through sync.
        var view = View(player);
        if (view != null && view.IsValid() && view.IsOwner())
        {
            view.GetZDO().Set(SafeKey, SeaGates.SeaGateFields.After(seconds));
        }
        Plugin.Log?.Verbose("Threshold: arrival protection for " + seconds.ToString("0.#") + " s");
    }

    /// <summary>Whether the character is under protection right now (the shared, ZDO-backed guard).</summary>
    public static bool Protected(Character character)
    {
        if (character is not Player) return false;
        var view = View(character);
        var zdo = view != null && view.IsValid() ? view.GetZDO() : null;
        // An unset key reads 0, which is never later than now, so a player with no cover counts as
        // unprotected.
        return zdo != null && zdo.GetLong(SafeKey) > SeaGates.SeaGateFields.Now;
    }

    /// <summary>
    /// Runs <b>after</b> ordinary choice. Clears the chosen target when it is a protected player.
    /// </summary>
    private static void AfterUpdateTarget(MonsterAI __instance)
    {
        if (__instance == null) return;
        ref var target = ref TargetCreature(__instance);
        // Runs after the game's own choice, so a protected player is dropped each update for as
        // long as the cover lasts.
        if (target != null && Protected(target)) target = null;
    }

    /// <summary>Clears all state when the world unloads.</summary>
    public static void Reset() => pending = false;
}
