using System;
using System.Collections.Generic;

namespace ZalraRia.Threshold.Map
{
    /// <summary>
    /// Remembers the last pin layout so a frame that matches it can be answered without recomputing it.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Keyed on the view and the spread setting as well as the points, rather than the points alone:
    /// those are what turn source positions into screen ones, and answering on points alone handed a
    /// stale layout back any frame one of them changed but not the points.
    /// </para>
    /// <para>
    /// One entry, not a keyed cache, because only the newest layout is worth keeping: the map asks
    /// every frame and the player moves, and a cache deep enough to outlast a move would be holding
    /// every view the map had ever been at.
    /// </para>
    /// </remarks>
    public sealed class PinLayoutCache
    {
        private readonly List<PinPoint> points = new();
        private MapView view;
        private bool spread;
        private bool hasLayout;

        /// <summary>
        /// True when the last layout was computed from exactly these inputs, which is the only time
        /// the map pins may hand the remembered layout back instead of recomputing.
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Why the view is part of the key.</b> The point list holds positions measured against
        /// that same view, and answering with it under a different one hands back positions for
        /// somewhere the map isn't.
        /// </para>
        /// </remarks>
        public bool Matches(MapView view, bool spread, IReadOnlyList<PinPoint> points)
        {
            // Nothing matches before the first Remember. Views are compared with ==, so a view
            // with a NaN field never matches and is always recomputed.
            if (!hasLayout || this.spread != spread || points == null || this.points.Count != points.Count || !SameView(this.view, view))
                return false;
            for (int i = 0; i < points.Count; i++)
                if (!this.points[i].Equals(points[i])) return false;
            return true;
        }

        /// <summary>Records a layout from the view, the spread setting and the inputs it was computed from, as a copy the caller may reuse.</summary>
        public void Remember(MapView view, bool spread, IReadOnlyList<PinPoint> points)
        {
            if (points == null) throw new ArgumentNullException(nameof(points));
            this.view = view;
            this.spread = spread;
            this.points.Clear();
            // Copied element by element, so the caller may refill its own list without changing
            // what is remembered.
            for (int i = 0; i < points.Count; i++) this.points.Add(points[i]);
            hasLayout = true;
        }

        /// <summary>
        /// Whether two views are the same, field by field.
        /// </summary>
        private static bool SameView(MapView a, MapView b) =>
            a.UvX == b.UvX && a.UvY == b.UvY
            && a.UvWidth == b.UvWidth && a.UvHeight == b.UvHeight
            && a.Width == b.Width && a.Height == b.Height;
    }
}
