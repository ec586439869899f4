using System.Collections.Generic;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Routing;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.Travel
{
    /// <summary>
    /// Tames through a jump: the tames following the player inside the configured radius
    /// go across with them. They are found before the teleport. Once the player lands,
    /// each one is moved through its ZDO, and also through its object if that is loaded.
    /// Ownership is taken first, as ZDO.SetPosition expects.
    /// </summary>
    public static class ThresholdTames
    {
        /// <summary>
        /// Tames still pending two minutes after the jump began are dropped.
        /// </summary>
        private const float GiveUpSeconds = 120f;

        /// <summary>
        /// ZDO ids rather than objects are held, since the tames' objects may be unloaded once the
        /// player leaves.
        /// </summary>
        private static readonly List<ZDOID> pending = new();
        private static MapPoint exit;
        private static float yaw;
        private static float startedAt;

        /// <summary>True when tames are to follow through our jumps.</summary>
        public static bool Enabled(ThresholdConfig settings) => settings != null && ThresholdModules.ExtrasActive()
            && settings.Get<bool>(ThresholdSettings.Tames.BringTames);

        /// <summary>
        /// The tames following the player right now, up to the cap. The list is empty
        /// when the setting is off or when there are none.
        /// </summary>
        public static List<ZDOID> Choose(Player player, ThresholdConfig settings)
        {
            var tames = new List<ZDOID>();

            if (player == null || !Enabled(settings))
            {
                return tames;
            }

            var views = new List<ZNetView>();
            var candidates = new List<TameCandidate>();

            foreach (var character in Character.GetAllCharacters())
            {
                if (character == null || character == player || character.IsPlayer())
                {
                    continue;
                }

                var view = character.GetComponent<ZNetView>();

                if (view == null || !view.IsValid())
                {
                    continue;
                }

                var ai = character.GetComponent<MonsterAI>();

                if (ai == null || ai.GetFollowTarget() != player.gameObject)
                {
                    continue;
                }

                var at = character.transform.position;
                // The candidate's index is the position of its view in views, so Select's chosen
                // indexes map straight back to views.
                candidates.Add(new TameCandidate(views.Count, new MapPoint(at.x, at.y, at.z), character.IsTamed(), true, character.IsDead()));
                views.Add(view);
            }

            var p = player.transform.position;
            var chosen = TameRules.Select(candidates, new MapPoint(p.x, p.y, p.z),
                settings.Get<float>(ThresholdSettings.Tames.TameRadius), settings.Get<int>(ThresholdSettings.Tames.MaxTames));

            foreach (var i in chosen)
            {
                tames.Add(views[i].GetZDO().m_uid);
            }

            Plugin.Log?.Debug($"Threshold tames: {candidates.Count} following, {tames.Count} chosen within {settings.Get<float>(ThresholdSettings.Tames.TameRadius):0.#} m"
                + (tames.Count > 0 ? ": " + string.Join(", ", chosen.Select(i => Utils.GetPrefabName(views[i].gameObject) + " " + views[i].GetZDO().m_uid)) : ""));

            return tames;
        }

        /// <summary>
        /// Lines the tames up for the jump. They are moved when <see cref="Tick"/> sees
        /// the landing.
        /// </summary>
        public static void Begin(List<ZDOID> tames, MapPoint exitPoint, float exitYaw)
        {
            // Cleared before the empty check, so a jump with no tames also drops any left from an
            // earlier jump.
            pending.Clear();

            if (tames == null || tames.Count == 0)
            {
                return;
            }

            pending.AddRange(tames);
            exit = exitPoint;
            yaw = exitYaw;
            startedAt = Time.time;
        }

        /// <summary>
        /// Moves the tames once the player's landing is in. It gives up after
        /// <see cref="GiveUpSeconds"/> (cancelled jumps, changed worlds). Run every frame.
        /// </summary>
        public static void Tick()
        {
            // Carts are ticked on every call, whether or not tames are pending.
            ThresholdCarts.Tick();

            if (pending.Count == 0)
            {
                return;
            }

            var player = Player.m_localPlayer;

            if (player == null || player.IsDead() || Time.time - startedAt > GiveUpSeconds)
            {
                Plugin.Log?.Debug($"Threshold tames: {pending.Count} left behind (player gone, dead or the jump timed out).");
                pending.Clear();
                return;
            }

            // Waits for the landing; pending stays intact for the frames in between.
            if (player.IsTeleporting())
            {
                return;
            }

            var landed = player.transform.position;

            // The player did not land at the exit, so the tames stay where they are.
            if (!TameRules.Landed(new MapPoint(landed.x, landed.y, landed.z), exit))
            {
                Plugin.Log?.Debug($"Threshold tames: the player is not over the exit after the jump; {pending.Count} stay where they are.");
                pending.Clear();
                return;
            }

            try
            {
                Move(new MapPoint(landed.x, landed.y, landed.z));
            }
            catch (System.Exception e)
            {
                Plugin.Log?.Warning($"Threshold tames: move failed: {e.GetType().Name}: {e.Message}");
            }

            // Cleared also after a failed move, so a failure is not retried on every frame.
            pending.Clear();
        }

        private static void Move(MapPoint landed)
        {
            var zdos = ZDOMan.instance;
            var scene = ZNetScene.instance;

            if (zdos is null || scene == null)
            {
                return;
            }

            var session = ZDOMan.GetSessionID();
            var moved = 0;

            // The index and the total go to Place so each tame gets its own spot around the exit.
            for (var i = 0; i < pending.Count; i++)
            {
                var zdo = zdos.GetZDO(pending[i]);

                if (zdo is null || !zdo.IsValid())
                {
                    Plugin.Log?.Debug($"Threshold tames: {pending[i]} no longer exists.");
                    continue;
                }

                var spot = TameRules.Place(landed, yaw, i, pending.Count);
                // When no floor is found, floor is null and Settle is given no height; the log
                // below then reports the tame as set at the player.
                var floor = ZoneSystem.instance != null && ZoneSystem.instance.FindFloor(
                    new Vector3(spot.X, TameRules.ProbeHeight(landed), spot.Z), out var y) ? y : (float?)null;
                var placed = TameRules.Settle(spot, landed, floor);
                var to = new Vector3(placed.X, placed.Y, placed.Z);
                // Ownership comes before SetPosition, which expects the local session to own the
                // ZDO.
                zdo.SetOwner(session);
                zdo.SetPosition(to);

                var view = scene.FindInstance(zdo);

                if (view != null)
                {
                    // A loaded object would otherwise keep its old place and carry it back, so the
                    // transform and body are moved too, and the velocity is zeroed to stop any
                    // motion from before the jump.
                    view.transform.position = to;
                    var body = view.GetComponent<Rigidbody>();

                    if (body != null)
                    {
                        body.position = to;
                        body.linearVelocity = Vector3.zero;
                    }
                }

                moved++;
                Plugin.Log?.Debug($"Threshold tames: {zdo.m_uid} moved to {to:F1}" + (view != null ? " (loaded)" : " (rebuilt by streaming)")
                    + (floor.HasValue && Mathf.Approximately(placed.Y, floor.Value) ? ", on the floor" : ", at the player (no floor at its spot)"));
            }

            Plugin.Log?.Debug($"Threshold tames: {moved} of {pending.Count} brought.");
        }

        /// <summary>Cleanup.</summary>
        public static void Reset() => pending.Clear();
    }
}
