/*
 * Registers Threshold with Crucible, binds its settings and text, and drives its subsystems
 * through Unity's lifecycle. Awake registers the product, builds two source conversions and
 * initialises the portal modules, and sets Ready only when every step succeeds. Start then decides
 * step-aside and applies Harmony patches before setting started. Update ticks text and settings
 * whenever Ready, and the remaining modules only once started, with UI work gated by AllowsUi. A
 * failure in Awake or Start, or destruction, runs Shutdown, which clears both flags, unpatches and
 * tears every module down.
 */
using System;
using BepInEx;
using ZalraRia.Cyribex.Crucible;
using HarmonyLib;

namespace ZalraRia.Threshold.Runtime
{

/// <summary>
/// Jotunn's network check requires the mod on every peer, with versions matching at minor level.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
[BepInDependency("com.cyribex.crucible", "0.3.33")]
[BepInDependency("com.cyribex.crucible.ui", "0.3.22")]
[BepInDependency("com.jotunn.jotunn", "2.30.2")]
[Jotunn.Utils.NetworkCompatibility(
    Jotunn.Utils.CompatibilityLevel.EveryoneMustHaveMod,
    Jotunn.Utils.VersionStrictness.Minor)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "com.cyribex.threshold";
    public const string Name = "Threshold";
    public const string Version = "0.3.11";
    public const string Family = "Waystone";

    private ProductRegistration registration;
    private CyribexLog log;
    /// <summary>
    /// The two conversions differ only in the last constructor flag; Shutdown disposes both.
    /// </summary>
    private Conversion.ThresholdSourceConversion conversion;
    private Conversion.ThresholdSourceConversion wayfareConversion;
    private Harmony harmony;
    /// <summary>
    /// Set only after Start finishes without throwing; it gates the module ticks in Update and
    /// LateUpdate.
    /// </summary>
    private bool started;

    // This product's Crucible registration, while the plugin is loaded.
    internal static ProductRegistration Source
    {
        get
        {
            // Looks the instance up through the chainloader, so this is null when the plugin is
            // not loaded or after Shutdown has cleared the registration.
            if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(Guid, out var info))
                return null;
            return (info.Instance as Plugin)?.registration;
        }
    }

    /// <summary>
    /// True only between a successful Awake and Shutdown; ThresholdModules checks it before every
    /// gate.
    /// </summary>
    public static bool Ready { get; private set; }
    public static bool AllowsUi { get; private set; }
    internal static CyribexLog Log { get; private set; }
    public static ThresholdConfig Settings { get; private set; }

    private void Awake()
    {
        // Assigned before the try so the catch block and Shutdown can log an initialization
        // failure.
        log = CyribexLog.For(Logger, Name);
        Log = log;
        try
        {
            // Throwing here sends a missing Crucible through the same reject-and-shutdown path as
            // any other failure.
            if (!ZalraRia.Cyribex.Crucible.Plugin.IsReady)
                throw new InvalidOperationException("Required Crucible is not ready");
            registration = ZalraRia.Cyribex.Crucible.Plugin.Services.Register(new ProductMetadata(
                Guid, Name, new System.Version(Version), new System.Version(0, 1), new System.Version(0, 1),
                MultiplayerPolicy.Required, Family));
            AllowsUi = CyribexHeadless.AllowsUi;
            Settings = ThresholdConfig.Bind(Config, log);
            ThresholdText.Initialize(Info.Metadata, Logger);
            conversion = new Conversion.ThresholdSourceConversion(Config, Settings, log, false);
            wayfareConversion = new Conversion.ThresholdSourceConversion(Config, Settings, log, true);
            Portals.ThresholdPortals.Initialize(registration);
            Portals.ThresholdPortalEdits.Initialize(registration);
            // Set last, so a throw in any earlier step leaves it false and Start and Update do
            // nothing.
            Ready = true;
            log.Info(AllowsUi
                ? "Threshold registered; step-aside is decided after plugin discovery."
                : "Threshold registered on a headless process; no UI is created.");
        }
        catch (Exception e)
        {
            string detail = "";
            // For a wrapped exception the root cause is appended with its stack trace flattened to
            // one line, e.g. " <- TypeLoadException: msg at frameA | frameB".
            if (e.InnerException != null)
            {
                Exception root = e.GetBaseException();
                detail = " <- " + root.GetType().Name + ": " + root.Message + " at "
                    + (root.StackTrace ?? "").Replace(Environment.NewLine, " | ");
            }
            log.Error("Threshold initialization rejected: " + e.GetType().Name + ": " + e.Message + detail);
            Shutdown();
        }
    }

    private void Start()
    {
        // Returns when Awake failed or Shutdown has already run.
        if (!Ready || registration == null || log == null)
            return;
        try
        {
            // Decide must run before patching because SteppedAside reads its result; when stepped
            // aside no patch is applied and harmony stays null, yet started still becomes true.
            ThresholdModules.Decide(log);
            if (!ThresholdModules.SteppedAside)
            {
                harmony = new Harmony(Guid);
                Portals.ThresholdPortalDiscovery.Patch(harmony);
                Travel.ThresholdTravel.Patch(harmony);
                Portals.ThresholdPortalEdits.Patch(harmony);
                SeaGates.SeaGates.Patch(harmony);
                // Jump, picker and map patches are applied only on processes that allow UI.
                if (AllowsUi)
                {
                    Travel.ThresholdJumps.Patch(harmony);
                    Map.ThresholdPickerWindow.Patch(harmony);
                    Map.ThresholdPickerWindow.Install();
                }
            }
            started = true;
        }
        catch (Exception e)
        {
            log.Error("Threshold start rejected: " + e.GetType().Name + ": " + e.Message);
            Shutdown();
        }
    }

    private void Update()
    {
        if (!Ready)
            return;
        // Text and settings tick even before Start, so they keep working while started is false.
        ThresholdText.Tick();
        Settings?.Tick();
        if (!started)
            return;
        if (log != null)
            ThresholdModules.Tick(log);
        // The discovery and routing gates are re-evaluated every frame, so setting changes take
        // effect without a restart.
        Portals.ThresholdPortalDiscovery.Tick(ThresholdModules.DiscoveryEnabled());
        Portals.ThresholdPortals.Tick(ThresholdModules.PortalRoutingActive());
        Portals.ThresholdPortalEdits.Tick();
        // Matches the patch condition in Start: sea gates tick only when their patches were
        // applied.
        if (!ThresholdModules.SteppedAside)
            SeaGates.SeaGates.Tick();
        if (AllowsUi)
        {
            Travel.ThresholdTravel.OpenPending();
            Map.ThresholdPickerWindow.Tick();
            Map.ThresholdTargetPicker.Tick();
            SeaGates.ThresholdSeaGatePicker.Tick();
            Travel.ThresholdTames.Tick();
        }
    }

    private void LateUpdate()
    {
        if (Ready && started && AllowsUi)
            Map.ThresholdMapPins.LateTick();
    }

    private void OnDestroy()
    {
        Shutdown();
    }

    private void Shutdown()
    {
        // Flags are cleared first so Update and LateUpdate stop driving modules while they are
        // torn down.
        Ready = false;
        started = false;
        wayfareConversion?.Dispose();
        wayfareConversion = null;
        conversion?.Dispose();
        conversion = null;
        // Unpatching by this instance's Id removes only patches registered under this plugin's
        // Guid.
        harmony?.UnpatchAll(harmony.Id);
        harmony = null;

        // Each step is isolated so one failure does not stop the rest.
        Action[] teardown =
        {
            Map.ThresholdMapPins.Shutdown,
            Map.ThresholdPickerWindow.Shutdown,
            Map.ThresholdTargetPicker.Shutdown,
            SeaGates.ThresholdSeaGatePicker.Shutdown,
            SeaGates.SeaGates.Reset,
            Travel.ThresholdJumps.Reset,
            Travel.ThresholdTravel.Reset,
            Portals.ThresholdPortalEdits.Shutdown,
            Portals.ThresholdPortals.Shutdown,
            Portals.ThresholdPortalDiscovery.Reset,
            ThresholdModules.Reset,
            ThresholdText.Shutdown,
        };
        foreach (Action step in teardown)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                // Only the exception type is logged, then teardown continues with the next step.
                log?.Warning("Threshold teardown: " + e.GetType().Name);
            }
        }

        // Settings and the Crucible registration are released after every module that may still
        // read them.
        Settings?.Shutdown();
        Settings = null;
        registration?.Dispose();
        registration = null;
    }
}
}
