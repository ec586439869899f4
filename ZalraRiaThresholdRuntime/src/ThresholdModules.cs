/*
 * Decides which parts of Threshold run by combining Crucible's product gate, a step-aside
 * decision, TeleportEverything detection and the bound settings. Decide runs once from
 * Plugin.Start and stores its results in static fields. The gate methods read that state together
 * with Plugin.Ready and Plugin.Settings on every call. Tick shows each notice at most once per
 * Crucible session generation, and Reset returns everything to the undecided state.
 */
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Integration;
using ZalraRia.Threshold.Picker;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime
{

public static class ThresholdModules
{
    public static void Decide(CyribexLog log)
    {
        // Declares the source mods only when none are declared for this Guid yet, so a repeated
        // Decide adds no duplicate declaration.
        if (!ZalraRia.Cyribex.Crucible.Plugin.Services.StepAside.Declared(Plugin.Guid).Any())
        {
            CyribexStepAside.Declare(
                Plugin.Guid, Plugin.Name,
                ProductStepAside.Sources.Select(s => new SourceMod(s.Guid, s.Name)));
        }
        CyribexStepAside.ShouldYield(Plugin.Guid);
        // The decision is taken over the GUIDs of all plugins the chainloader has loaded.
        stepAside = ProductStepAside.Decide(BepInEx.Bootstrap.Chainloader.PluginInfos.Keys);
        if (stepAside.SteppedAside)
            log.Info("Threshold steps aside for " + stepAside.SourceNames + ".");
        teleportEverything = TeleportEverythingStepAside.Installed(
            BepInEx.Bootstrap.Chainloader.PluginInfos.Keys);
        if (teleportEverything)
            log.Info("Threshold leaves Teleport Listed Items and Bring Tames to TeleportEverything.");
    }

    /// <summary>
    /// False before Decide and after Reset.
    /// </summary>
    public static bool SteppedAside { get { return stepAside != null && stepAside.SteppedAside; } }

    // Crucible's product gate for Threshold, with the reason when it is off.
    public static bool ProductActive(out ConfigBlockReason reason)
    {
        // Preset so the reason reads RequirementInactive when a false Plugin.Ready short-circuits
        // the Crucible call.
        reason = ConfigBlockReason.RequirementInactive;
        return Plugin.Ready && CyribexAuthority.ProductActive(Plugin.Guid, ref reason);
    }

    // The single gate for the mod's behaviour. It is Crucible's product gate,
    // arbitrated with the step-aside set the one time Decide ran.
    public static bool Active()
    {
        ThresholdConfig cfg = Plugin.Settings;
        return Plugin.Ready && cfg != null && !SteppedAside
            && cfg.Get(ThresholdSettings.General.Enabled) && ProductActive(out _);
    }

    // Let TeleportEverything own listed items and tames. General.Enabled still
    // gates routing and the picker; only these two extras step aside.
    public static bool ExtrasActive()
    {
        return TeleportEverythingStepAside.ExtrasActive(teleportEverything, Active());
    }

    /// <summary>
    /// With no settings bound, Map is assumed.
    /// </summary>
    public static TeleportMode Mode { get { ThresholdConfig cfg = Plugin.Settings; return cfg == null ? TeleportMode.Map : cfg.Get(ThresholdSettings.General.TeleportMode); } }

    /// <summary>
    /// Active plus the mode rule, so portal routes run only for modes PortalModeRules accepts.
    /// </summary>
    public static bool PortalRoutingActive()
    {
        return Active() && PortalModeRules.Routes(Mode);
    }

    public static bool ServerActive()
    {
        return PortalRoutingActive();
    }

    public static bool DiscoveryEnabled()
    {
        ThresholdConfig cfg = Plugin.Settings;
        // Unlike PortalRoutingActive, this also requires that Decide has run but does not consult
        // Crucible's product gate.
        return Plugin.Ready && cfg != null && stepAside != null && !SteppedAside
            && cfg.Get(ThresholdSettings.General.Enabled) && PortalModeRules.Routes(Mode);
    }

    // Each notice is shown once per Crucible session generation.
    public static void Tick(CyribexLog log)
    {
        if (!Plugin.Ready || Player.m_localPlayer == null)
            return;
        SessionSnapshot session = ZalraRia.Cyribex.Crucible.Plugin.Session;
        // Generations start at -1 so the first session always shows the notice; after generation 3
        // is shown it stays silent until the generation changes.
        if (stepAside != null && stepAside.SteppedAside && noticedSession != session.Generation)
        {
            noticedSession = session.Generation;
            ThresholdText.Centre(ThresholdText.Format("step_aside", stepAside.SourceNames), log);
        }
        ThresholdConfig cfg = Plugin.Settings;
        // The TeleportEverything notice appears only while Active and one of the two extras it
        // takes over is switched on.
        if (teleportEverything && teNoticedSession != session.Generation && cfg != null && Active()
            && (cfg.Get(ThresholdSettings.Tames.BringTames) || cfg.Get(ThresholdSettings.Cheats.TeleportListedItems)))
        {
            teNoticedSession = session.Generation;
            ThresholdText.Centre(ThresholdText.Text("te_step_aside"), log);
        }
        // Only the two missing-side reasons produce a notice, and only once authority is ready.
        if (offNoticedSession != session.Generation && session.AuthorityReady && !ProductActive(out var reason)
            && (reason == ConfigBlockReason.RequiredClientMissing || reason == ConfigBlockReason.RequiredServerMissing))
        {
            offNoticedSession = session.Generation;
            string message = ThresholdText.Text(reason == ConfigBlockReason.RequiredClientMissing
                ? "off_no_crucible" : "off_no_threshold");
            ThresholdText.Centre(message, log);
            log.Info(message);
        }
    }

    /// <summary>
    /// After Reset the notice generations are -1 again, so the next Decide and session show each
    /// notice anew.
    /// </summary>
    public static void Reset()
    {
        stepAside = null;
        noticedSession = -1;
        offNoticedSession = -1;
        teleportEverything = false;
        teNoticedSession = -1;
    }

    private static StepAsideDecision stepAside;
    private static bool teleportEverything;
    private static long noticedSession = -1;
    private static long offNoticedSession = -1;
    private static long teNoticedSession = -1;
}
}
