using System;
using System.Collections.Generic;
using ZalraRia.Threshold.Picker;

namespace ZalraRia.Threshold.Map
{
    /// <summary>Where the picker's own map background sits inside its panel.</summary>
    public readonly struct MapView
    {
        /// <summary>A view from the image's position inside the texture, the image's size inside the texture, and the panel's own size.</summary>
        public MapView(float uvX, float uvY, float uvWidth, float uvHeight, float width, float height)
        {
            UvX = uvX;
            UvY = uvY;
            UvWidth = uvWidth;
            UvHeight = uvHeight;
            Width = width;
            Height = height;
        }

        /// <summary>The image's x position inside the texture, zero to one.</summary>
        public float UvX { get; }

        /// <summary>The image's y position inside the texture, zero to one.</summary>
        public float UvY { get; }

        /// <summary>The image's width inside the texture, zero to one.</summary>
        public float UvWidth { get; }

        /// <summary>The image's height inside the texture, zero to one.</summary>
        public float UvHeight { get; }

        /// <summary>The panel's width.</summary>
        public float Width { get; }

        /// <summary>The panel's height.</summary>
        public float Height { get; }
    }

    /// <summary>
    /// Where the picker's own pins go, kept apart from the engine's so turning one off never turns the
    /// other off.
    /// </summary>
    /// <remarks>
    /// These are drawn and clicked by this window and never touch the engine's pin tables.
    /// </remarks>
    public static class OrdinaryMapPins
    {
        /// <summary>
        /// The size, in pixels, this window's pins are drawn at.
        /// </summary>
        public const float IconSize = 24f;

        /// <summary>
        /// Whether the window draws its own pins: only over the large map, with the UI allowed and the
        /// window active, and while portal pins are shown or a session is open.
        /// </summary>
        public static bool Shows(bool allowsUi, bool active, bool showPortalPins, bool largeMap, bool inSession)
        {
            // All four window conditions must hold. Portal pins may be off if a session is open.
            return allowsUi && active && (showPortalPins || inSession) && largeMap;
        }

        /// <summary>Every destination's pin, in list order.</summary>
        /// <remarks>
        /// No here or player marker: only destinations.
        /// </remarks>
        public static IReadOnlyList<MapPinSpec> Build(IReadOnlyList<PickerGroup> groups, bool accessModesEnabled, bool highlightStone = false)
        {
            var plan = MapPinPlan.Build(groups, null, null, null, accessModesEnabled, highlightStone);
            var pins = new List<MapPinSpec>(plan.DestinationCount);
            for (int i = 0; i < plan.DestinationCount; i++) pins.Add(plan.Pins[i]);
            return pins.AsReadOnly();
        }

        /// <summary>The text a destination's pin carries, which is empty whenever labels are off.</summary>
        public static string Label(MapPinSpec pin, bool showLabels, string untagged)
        {
            if (pin == null) throw new ArgumentNullException(nameof(pin));
            // A pin with no label falls back to the untagged text, and a null untagged text gives
            // an empty label rather than null.
            return !showLabels ? "" : pin.Label.Length > 0 ? pin.Label : untagged ?? "";
        }

        /// <summary>A marker centre's screen position, which is how the window draws and clicks it.</summary>
        public static PinPoint ToGui(float mx, float my, MapView view) =>
            new((mx - view.UvX) / view.UvWidth * view.Width, (my - view.UvY) / view.UvHeight * view.Height);

        /// <summary>Whether a marker centre falls on the image rather than on its border.</summary>
        public static bool Visible(float mx, float my, MapView view) =>
            mx > view.UvX && mx < view.UvX + view.UvWidth && my > view.UvY && my < view.UvY + view.UvHeight;
    }

    /// <summary>
    /// A marker centre on the window's own map, as a position inside that map's panel.
    /// </summary>
    /// <remarks>
    /// Structural equality is what lets the layout cache leave the layout alone on a frame where
    /// nothing has moved, which is most of them.
    /// </remarks>
    public readonly struct PinPoint : IEquatable<PinPoint>
    {
        /// <summary>A marker centre from its position inside the panel.</summary>
        public PinPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>Pixels right of the panel's left edge.</summary>
        public float X { get; }

        /// <summary>Pixels above the panel's bottom edge, which is how the canvas measures height.</summary>
        public float Y { get; }

        /// <inheritdoc />
        public bool Equals(PinPoint other) => X.Equals(other.X) && Y.Equals(other.Y);

        /// <inheritdoc />
        public override bool Equals(object? obj) => obj is PinPoint point && Equals(point);

        /// <inheritdoc />
        public override int GetHashCode() => (X, Y).GetHashCode();

        /// <inheritdoc />
        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    /// <summary>
    /// Pushes coincident map pins apart without moving the one they really stand for.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Several portals can stand a fraction of a unit apart, and at a zoom fit to the whole map they
    /// are only a few screen pixels apart. Spreading draws them around their shared point instead, so
    /// overlaps no longer hide one, and the real position is still what they travel to - nothing here
    /// writes to a position.
    /// </para>
    /// <para>
    /// Disabled, every pin stays where it is.
    /// </para>
    /// </remarks>
    public static class PinSpread
    {
        /// <summary>
        /// Counts the pooled lists handed out in the current layout. It is reset each call so the
        /// pool is reused from the start.
        /// </summary>
        private static int poolUsed;

        /// <summary>
        /// Where two or more coincident pins land, around their shared centre.
        /// Convenience over <see cref="LayoutInto"/>.
        /// </summary>
        public static IReadOnlyList<PinPoint> Spread(IReadOnlyList<PinPoint> points, float gap, bool enabled)
        {
            var positions = new List<PinPoint>();
            var sides = new List<LabelSide>();
            LayoutInto(points, gap, enabled, positions, sides);
            return positions;
        }

        /// <summary>
        /// Which side of its pin each label belongs on, after the same grouping as
        /// <see cref="Spread"/>.
        /// </summary>
        /// <remarks>
        /// A label belongs on the side its marker was pushed to.
        /// </remarks>
        public static IReadOnlyList<LabelSide> LabelSides(IReadOnlyList<PinPoint> points, float gap, bool enabled)
        {
            var positions = new List<PinPoint>();
            var sides = new List<LabelSide>();
            LayoutInto(points, gap, enabled, positions, sides);
            return sides;
        }

        /// <summary>How many times the scratch arrays and lists have had to grow.</summary>
        public static int ScratchGrows { get; private set; }

        /// <summary>
        /// The allocation-free spread behind <see cref="Spread"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The union-find arrays and the pool of per-cluster member lists persist across calls and
        /// only grow, so a steady map stops allocating. <paramref name="positions"/> and
        /// <paramref name="sides"/> may be the caller's own cached lists; both are cleared and
        /// refilled, so <paramref name="positions"/> ends holding exactly what <see cref="Spread"/>
        /// returned.
        /// </para>
        /// </remarks>
        public static void LayoutInto(IReadOnlyList<PinPoint> points, float gap, bool enabled, List<PinPoint> positions, List<LabelSide> sides)
        {
            static int Root(int node)
            {
                while (parents[node] != node) node = parents[node] = parents[parents[node]];
                return node;
            }
            if (points == null) throw new ArgumentNullException(nameof(points));
            if (positions == null) throw new ArgumentNullException(nameof(positions));
            if (sides == null) throw new ArgumentNullException(nameof(sides));

            positions.Clear();
            sides.Clear();
            for (int i = 0; i < points.Count; i++)
            {
                positions.Add(points[i]);
                sides.Add(LabelSide.Below);
            }

            // Nothing that can overlap still overlaps, and this is the common case: most maps carry a
            // handful of portals and most of those are apart.
            if (!enabled || points.Count < 2 || !(gap > 0f)) return;

            // Union-find over every pair closer than the gap, rather than repeated passes.
            EnsureParents(points.Count);
            for (int i = 0; i < points.Count; i++) parents[i] = i;
            // Squared distances avoid a square root. Pairs exactly one gap apart are not joined.
            float gap2 = gap * gap;
            for (int i = 0; i < points.Count; i++)
            {
                for (int j = i + 1; j < points.Count; j++)
                {
                    float dx = points[i].X - points[j].X;
                    float dy = points[i].Y - points[j].Y;
                    if (dx * dx + dy * dy >= gap2) continue;
                    // Joining is transitive, so a chain of close pins becomes one cluster even
                    // when its ends are far apart.
                    parents[Root(j)] = Root(i);
                }
            }

            // A cluster is laid out around the centroid of its members rather than its first one, so
            // spreading near a real position still reads as being about that position.
            clusters.Clear();
            // The pool lists from the previous call are handed out again from the start, and Rent
            // clears each one.
            poolUsed = 0;
            for (int i = 0; i < points.Count; i++)
            {
                int root = Root(i);
                if (!clusters.TryGetValue(root, out var members))
                    clusters[root] = members = Rent();
                members.Add(i);
            }
            foreach (var members in clusters.Values)
            {
                int n = members.Count;
                // A lone pin keeps its original position and the Below side set above.
                if (n < 2) continue;

                double cx = 0;
                double cy = 0;
                foreach (var ix in members)
                {
                    cx += points[ix].X;
                    cy += points[ix].Y;
                }
                cx /= n;
                cy /= n;

                // The chord between neighbours has to be at least the gap, so the ring grows with the
                // count instead of letting a fixed radius pinch them together.
                double radius = gap / (2.0 * Math.Sin(Math.PI / n));

                // The first member sits at a quarter turn and the rest follow at equal steps.
                for (int k = 0; k < n; k++)
                {
                    // k = 0 gives theta = pi/2, so dx 0 and dy 1. Later members step around by
                    // 2pi/n.
                    double theta = Math.PI / 2 - 2.0 * Math.PI * k / n;
                    double dx = Math.Cos(theta);
                    double dy = Math.Sin(theta);
                    positions[members[k]] = new PinPoint((float)(cx + radius * dx), (float)(cy + radius * dy));

                    // Which side carries the label is fixed by the angle: mostly vertical offsets put
                    // it above or below, mostly horizontal ones to the side.
                    sides[members[k]] = Math.Abs(dy) >= Math.Abs(dx) - 1e-6
                        ? dy > 0 ? LabelSide.Above : LabelSide.Below
                        : dx > 0 ? LabelSide.Right : LabelSide.Left;
                }
            }
        }

        // Scratch state, used from the GUI thread only.
        private static void EnsureParents(int count)
        {
            // The array only grows and is never shrunk. Its contents are reset by the caller
            // before each use.
            if (parents.Length >= count) return;
            // Sizes double from the current length. For example, at length 4 a count of 9 grows it
            // to 16.
            int size = parents.Length == 0 ? count : parents.Length;
            while (size < count) size *= 2;
            parents = new int[size];
            ScratchGrows++;
        }

        private static List<int> Rent()
        {
            List<int> list;
            if (poolUsed < pool.Count)
            {
                list = pool[poolUsed];
            }
            else
            {
                list = new List<int>();
                pool.Add(list);
                ScratchGrows++;
            }
            poolUsed++;
            // A reused list still holds last call's members until it is cleared here.
            list.Clear();
            return list;
        }

        private static int[] parents = Array.Empty<int>();
        private static readonly Dictionary<int, List<int>> clusters = new();
        private static readonly List<List<int>> pool = new();
    }
}
