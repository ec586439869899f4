/*
 * Works out how long a portal jump lasts and how its timer runs. Seconds scales the duration with
 * distance, Speed turns a duration into a rate, and Step advances a timer in two phases up to the
 * game's 8-second arrival mark. HoldLanding keeps the timer just short of arrival until the
 * traveller has settled.
 */
using System;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Routing
{
    public static class JumpRules
    {
        public const float GameArrival = 8f;
        private const float MinSeconds = 0.05f;

        public static float Seconds(float metres, float range, float shortest)
        {
            float fraction = range > 0f ? Clamp01(metres / range) : 1f;
            float floor = Math.Min(Math.Max(shortest, 0f), GameArrival);
            // The duration runs linearly from the shortest time up to 8. Example: 500 m over a
            // 1000 m range with a shortest time of 2 gives 2 + 6 × 0.5 = 5 seconds. A range of 0
            // or less gives the full 8.
            return floor + (GameArrival - floor) * fraction;
        }

        public static float Speed(float seconds)
        {
            return Speed(seconds, GameArrival);
        }

        public static float Speed(float seconds, float span)
        {
            return span / Math.Max(seconds, MinSeconds);
        }

        public static float MapDistance(MapPoint a, MapPoint b)
        {
            double dx = a.X - b.X;
            double dz = a.Z - b.Z;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        public const float MoveAt = 2f;
        public const float PreMoveMax = 0.25f;

        public static float Step(float timer, float dt, float seconds)
        {
            if (timer >= GameArrival || seconds >= GameArrival || dt <= 0f) return timer;
            // Example for 5 seconds: preMove is 0.25, so below 2 the timer gains dt × 7 per step,
            // capped at 2. After that it gains dt × (6 / 4.75 − 1) ≈ dt × 0.26, capped at 8.
            float preMove = Math.Min(PreMoveMax, seconds * PreMoveMax);
            return timer < MoveAt
                ? Math.Min(timer + dt * (Speed(preMove, MoveAt) - 1f), MoveAt)
                : Math.Min(timer + dt * (Speed(seconds - preMove, 6f) - 1f), GameArrival);
        }

        public static float HoldLanding(float timer, float dt, float sinceStart, bool settled)
        {
            // This applies only after the move phase starts and within the first 8 seconds. Until
            // the traveller settles, the timer is held below arrival by 1.5 frames.
            if (timer < MoveAt || sinceStart >= GameArrival || settled) return timer;
            return Math.Min(timer, GameArrival - dt * 1.5f);
        }

        private static float Clamp01(float value)
        {
            return float.IsNaN(value) ? 1f : Math.Min(1f, Math.Max(0f, value));
        }
    }
}
