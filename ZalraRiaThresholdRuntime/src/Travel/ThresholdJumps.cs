using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Routing;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.Travel
{
    /// <summary>
    /// Quicker distant portal jumps: the legs in <see cref="JumpRules"/> replace the game's
    /// timer so the jump is short. The settings can also skip the load screen when the
    /// destination is loaded already.
    ///
    /// If anything does not check out, the game's own behaviour holds. A changed member is
    /// reported once and then left alone.
    /// </summary>
    public static class ThresholdJumps
    {
        /// <summary>
        /// The game's private fields are bound by name when the type loads; a renamed field
        /// surfaces as an exception that Fail catches, turning quick jumps off.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, bool> Teleporting = AccessTools.FieldRefAccess<Player, bool>("m_teleporting");
        private static readonly AccessTools.FieldRef<Player, bool> Distant = AccessTools.FieldRefAccess<Player, bool>("m_distantTeleport");
        private static readonly AccessTools.FieldRef<Player, float> Timer = AccessTools.FieldRefAccess<Player, float>("m_teleportTimer");
        private static readonly AccessTools.FieldRef<Player, Vector3> From = AccessTools.FieldRefAccess<Player, Vector3>("m_teleportFromPos");
        private static readonly AccessTools.FieldRef<Player, Vector3> Target = AccessTools.FieldRefAccess<Player, Vector3>("m_teleportTargetPos");
        private static readonly AccessTools.FieldRef<Hud, bool> HaveSetupLoadScreen = AccessTools.FieldRefAccess<Hud, bool>("m_haveSetupLoadScreen");

        /// <summary>The fade-out of the screen for a jump whose landing is loaded already.</summary>
        private const float FadeSeconds = 1f;

        /// <summary>The fade to black of a quick jump.</summary>
        private const float FastFadeSeconds = 0.2f;

        /// <summary>
        /// Eight seconds is the value treated as the game's own jump length: at 8 or more the timer
        /// is left to the game and the fast fade is not drawn.
        /// </summary>
        private static float seconds = JumpRules.GameArrival;

        /// <summary>True while the running jump is one of ours.</summary>
        private static bool ours;

        /// <summary>True when the teleport screen is to be skipped entirely (local only, not synced).</summary>
        private static bool clearScreen;

        /// <summary>Game time at the start of ours, for the landing settle.</summary>
        private static float startedAt;
        /// <summary>
        /// Once set, Started returns early for every later jump until the game restarts; Reset does
        /// not clear it.
        /// </summary>
        private static bool failed;

        /// <summary>Installs the jump, screen and native portal hooks.</summary>
        public static void Patch(Harmony harmony)
        {
            harmony.Patch(AccessTools.Method(typeof(Player), "UpdateTeleport", [typeof(float)]),
                prefix: new HarmonyMethod(typeof(ThresholdJumps), nameof(BeforeStep)));
            harmony.Patch(AccessTools.Method(typeof(Hud), "UpdateBlackScreen", [typeof(Player), typeof(float)]),
                prefix: new HarmonyMethod(typeof(ThresholdJumps), nameof(BeforeScreen)));

            harmony.Patch(AccessTools.Method(typeof(TeleportWorld), nameof(TeleportWorld.Teleport), [typeof(Player)]),
                prefix: new HarmonyMethod(typeof(ThresholdJumps), nameof(BeforeNativePortal)),
                postfix: new HarmonyMethod(typeof(ThresholdJumps), nameof(AfterNativePortal)));

            ThresholdAreaLoading.Patch(harmony);
        }

        /// <summary>Every native portal starts a jump; only ours are shortened.</summary>
        private static void BeforeNativePortal(Player player, out bool __state)
        {
            // The state is taken before the portal runs, since IsTeleporting is already true
            // afterwards and could not tell a new jump from one in progress.
            __state = player != null && player == Player.m_localPlayer && !player.IsTeleporting() && ThresholdModules.Active()
                && ThresholdModules.Mode == TeleportMode.Default;
        }

        /// <summary>
        /// Adopts the jump when the portal actually started one. A jump that did not
        /// start is not adopted.
        /// </summary>
        private static void AfterNativePortal(Player player, bool __state)
        {
            // Checking IsTeleporting again keeps a portal that refused the jump from being
            // adopted.
            if (__state && player != null && player.IsTeleporting())
            {
                Started(player);
            }
        }

        /// <summary>
        /// Called when a jump starts. Decides whether the quick route applies and how
        /// long it takes, and whether the teleport screen can be skipped.
        /// </summary>
        public static void Started(Player player)
        {
            // Cleared first so an early return leaves no earlier jump marked as ours.
            ours = false;
            var settings = Plugin.Settings;

            if (settings is null || player is null || player != Player.m_localPlayer || failed)
            {
                return;
            }

            try
            {
                // Only distant jumps are shortened; a nearby jump is left to the game.
                if (!Teleporting(player) || !Distant(player))
                {
                    return;
                }

                var target = Target(player);
                var distance = JumpRules.MapDistance(Point(From(player)), Point(target));
                // With quick portals off the length stays at 8, so BeforeStep leaves the timer to
                // the game and the jump stays unshortened.
                seconds = settings.Get<bool>(ThresholdSettings.Jumps.QuickPortals)
                    ? JumpRules.Seconds(distance, settings.Get<float>(ThresholdSettings.Jumps.QuickPortalRange), settings.Get<float>(ThresholdSettings.Jumps.QuickPortalSeconds))
                    : JumpRules.GameArrival;
                // Read once at the start: an area that loads during the jump does not clear the
                // screen later.
                clearScreen = settings.Get<bool>(ThresholdSettings.Jumps.ScreenOnlyWhenLoading)
                    && ZNetScene.instance != null && ZNetScene.instance.IsAreaReady(target);
                // Time.time is game time, so a paused game does not count towards the landing
                // settle.
                startedAt = Time.time;
                ours = true;
                Plugin.Log?.Verbose($"Threshold: jump of {distance:F0} m takes {seconds:0.#} s{(clearScreen ? ", target loaded already (no teleport screen)" : "")}");
            }
            catch (System.Exception e)
            {
                Fail(e);
            }
        }

        /// <summary>True while the game is teleporting the player locally for one of ours.</summary>
        public static bool Running(Player player) => ours && player != null && player == Player.m_localPlayer && player.IsTeleporting();

        /// <summary>
        /// True while one of ours runs with its teleport screen up, the target area was not
        /// loaded when it started, and quick area loading is on.
        /// </summary>
        public static bool LoadingBehindScreen()
        {
            var player = Player.m_localPlayer;
            var settings = Plugin.Settings;
            return Running(player) && !clearScreen && settings != null && settings.Get<bool>(ThresholdSettings.Jumps.QuickAreaLoading);
        }

        /// <summary>
        /// The jump's own clock, run where the game advances <c>m_teleportTimer</c>. A held
        /// crew jump takes precedence; for one of ours the timer is stepped by
        /// <see cref="JumpRules.Step"/> and held at the landing until the area is settled.
        /// </summary>
        private static bool BeforeStep(Player __instance, float dt)
        {
            if (__instance == null || __instance != Player.m_localPlayer)
            {
                return true;
            }

            // A held crew jump owns the timer; the game's own step is skipped only when
            // CrewHold.Step reports that it handled the frame.
            if (SeaGates.CrewHold.Holding)
            {
                return !SeaGates.CrewHold.Step(__instance, dt);
            }

            // Runs on every frame of the local player, also when no jump of ours is under way.
            SeaGates.CrewHold.Between(__instance);

            if (!ours)
            {
                return true;
            }

            try
            {
                // A jump that ended or a module that went inactive drops the adoption, so a later
                // native jump is not treated as ours.
                if (!Teleporting(__instance) || !ThresholdModules.Active())
                {
                    ours = false;
                    return true;
                }

                if (!Distant(__instance) || seconds >= JumpRules.GameArrival)
                {
                    return true;
                }

                ref float timer = ref Timer(__instance);
                timer = JumpRules.Step(timer, dt, seconds);
                // The order matters: the timer is stepped first and then held at the landing, so
                // the hold sees the stepped value and overrides the landing until the area has
                // settled.
                timer = JumpRules.HoldLanding(timer, dt, Time.time - startedAt, ThresholdAreaLoading.Settled(Target(__instance)));
            }
            catch (System.Exception e)
            {
                Fail(e);
            }

            // The game's own step still runs after ours, so the timer set here is what it works
            // on.
            return true;
        }

        /// <summary>
        /// The black screen during one of ours: faded out when the target is already
        /// loaded, otherwise faded in quickly for a shortened jump.
        /// </summary>
        private static bool BeforeScreen(Hud __instance, Player player, float dt)
        {
            if (!ours || __instance == null || !Local(player))
            {
                return true;
            }

            try
            {
                if (clearScreen && player.IsTeleporting())
                {
                    // The game would bring a screen already set up straight back.
                    HaveSetupLoadScreen(__instance) = false;
                    // Alpha drops by dt/FadeSeconds each frame, so a fully black screen clears in
                    // one second.
                    __instance.m_loadingScreen.alpha = Mathf.MoveTowards(__instance.m_loadingScreen.alpha, 0f,
                        dt / FadeSeconds);
                    if (__instance.m_loadingScreen.alpha <= 0f)
                    {
                        __instance.m_loadingScreen.gameObject.SetActive(false);
                    }

                    // Returning false skips the game's screen update entirely while the screen is
                    // cleared.
                    return false;
                }

                // The black fade, quicker than the game's own for a shortened jump.
                if (!clearScreen && seconds < JumpRules.GameArrival && player.ShowTeleportAnimation())
                {
                    __instance.m_loadingScreen.gameObject.SetActive(true);
                    // With 0.2 s the screen goes from clear to black in a fifth of the time of a
                    // one-second fade; the game's own update still runs afterwards.
                    __instance.m_loadingScreen.alpha = Mathf.MoveTowards(__instance.m_loadingScreen.alpha, 1f,
                        dt / FastFadeSeconds);
                }
            }
            catch (System.Exception e)
            {
                Fail(e);
            }

            return true;
        }

        private static bool Local(Player player) => player != null && player == Player.m_localPlayer && !player.IsDead() && !player.IsSleeping();

        private static MapPoint Point(Vector3 v) => new(v.x, v.y, v.z);

        private static void Fail(System.Exception e)
        {
            // Any failure drops the running jump at once, but only the first one is logged.
            ours = false;

            if (failed)
            {
                return;
            }

            failed = true;
            Plugin.Log?.Error($"Threshold: quick jumps are off (the game's jump members changed): {e.GetType().Name}: {e.Message}");
        }

        /// <summary>Cleanup.</summary>
        public static void Reset()
        {
            ours = false;
            clearScreen = false;
            seconds = JumpRules.GameArrival;
            // Area-loading state is cleared with the jump state so nothing carries over into
            // another world.
            ThresholdAreaLoading.Reset();
        }
    }
}
