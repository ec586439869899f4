/*
 * Chooses which tamed followers travel with a player and where each lands. Select filters the
 * candidates and keeps the nearest within reach, up to a limit. Place fans them out in rows of
 * arcs ahead of the exit. Settle and ProbeHeight fit each spot to the floor, and Landed tells when
 * the traveller has reached the exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Routing
{
    public readonly struct TameCandidate
    {
        public TameCandidate(int id, MapPoint position, bool tamed, bool followsTraveller, bool dead)
        {
            Id = id;
            Position = position;
            Tamed = tamed;
            FollowsTraveller = followsTraveller;
            Dead = dead;
        }

        public int Id { get; }
        public MapPoint Position { get; }
        public bool Tamed { get; }
        public bool FollowsTraveller { get; }
        public bool Dead { get; }
    }

    public static class TameRules
    {
        public const float Spacing = 2.5f;
        private const int PerArc = 6;
        private const float HalfArc = 75f;
        private const float LandedRange = 6f;
        public const float MaxStepUp = 2f;
        public const float MaxStepDown = 4f;

        public static IReadOnlyList<int> Select(IEnumerable<TameCandidate> candidates, MapPoint traveller, float radius, int max)
        {
            if (candidates == null) throw new ArgumentNullException(nameof(candidates));
            // The requested radius and limit both pass through the settings' Normalize before use.
            float reach = ThresholdSettings.Tames.TameRadius.Normalize(radius);
            int count = ThresholdSettings.Tames.MaxTames.Normalize(max);
            // Only living, tamed followers at finite positions count. Distance is measured in 3D,
            // and equal distances are broken by Id so the choice is repeatable.
            return candidates
                .Where(c => c.Tamed && c.FollowsTraveller && !c.Dead && c.Position.IsFinite)
                .Select(c => (Id: c.Id, Distance: Distance(c.Position, traveller)))
                .Where(c => c.Distance <= reach)
                .OrderBy(c => c.Distance)
                .ThenBy(c => c.Id)
                .Take(count)
                .Select(c => c.Id)
                .ToList();
        }

        public static MapPoint Place(MapPoint anchor, float yaw, int index, int count)
        {
            int depth = Math.Max(0, index) / PerArc;
            int across = Math.Min(PerArc, Math.Max(1, count) - depth * PerArc);
            int order = Math.Max(0, index) % PerArc;
            // Each row holds up to 6 tames spread over ±75°, and each further row sits 2.5 m
            // further out. Example: index 7 of 8 is in row 1 with 2 across, at order 1, giving
            // +75° at 5 m. A lone tame goes straight ahead at 2.5 m.
            float offset = across <= 1 ? 0f : -HalfArc + 2 * HalfArc * order / (across - 1);
            double angle = (yaw + offset) * Math.PI / 180d;
            float reach = Spacing * (depth + 1);
            return new MapPoint((float)(anchor.X + Math.Sin(angle) * reach), anchor.Y, (float)(anchor.Z + Math.Cos(angle) * reach));
        }

        public static float ProbeHeight(MapPoint traveller)
        {
            // Probing starts at the top of the accepted floor range.
            return traveller.Y + MaxStepUp;
        }

        public static MapPoint Settle(MapPoint spot, MapPoint traveller, float? floor)
        {
            // Unlike the cart rule, there is no lift. An out-of-range or missing floor puts the
            // tame on the traveller's own point, not on the planned spot.
            return floor is float level && !float.IsNaN(level) && !float.IsInfinity(level) && level <= traveller.Y + MaxStepUp && level >= traveller.Y - MaxStepDown
                ? new MapPoint(spot.X, level, spot.Z)
                : traveller;
        }

        public static bool Landed(MapPoint traveller, MapPoint exit)
        {
            double dx = traveller.X - exit.X, dz = traveller.Z - exit.Z;
            // Only horizontal distance counts, within 6 m of the exit.
            return Math.Sqrt(dx * dx + dz * dz) <= LandedRange;
        }

        private static double Distance(MapPoint a, MapPoint b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
