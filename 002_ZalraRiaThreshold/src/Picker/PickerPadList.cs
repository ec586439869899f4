using System.Collections.Generic;

namespace ZalraRia.Threshold.Picker
{
    /// <summary>
    /// What the travel upgrade pads look like, in a form the picker can compare from one frame to the
    /// next.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The three states are exactly what the render derives from a pad, and they are the axis the
    /// picker ranks on (see <see cref="PickerRank"/>). Nothing else about a pad is ever read: not
    /// which kinds it takes, not its distance, not which ring it is. Two pads can share a state and
    /// differ in every other way, so keying on coordinates alone is not enough and this state is not
    /// optional.
    /// </para>
    /// <para>
    /// The invalidation delta agreed with the reviewer: "re-order when a state changes OR when the pad
    /// list changes". One type carries both conditions so the two sites that read the value cannot
    /// disagree about the shape.
    /// </para>
    /// </remarks>
    public static class PickerPadList
    {
        /// <summary>
        /// These three values are the whole vocabulary of a snapshot entry. Changing one changes
        /// what every stored snapshot compares equal to.
        /// </summary>
        public const int Missing = 0;
        public const int Blocked = 1;
        public const int Ready = 2;

        /// <summary>
        /// True only when both snapshots mean the same thing, pad for pad. An absent list is never
        /// unchanged, not even from another absent one.
        /// </summary>
        public static bool Unchanged(IReadOnlyList<int> cached, IReadOnlyList<int> now)
        {
            // A null on either side counts as changed, so the first frame with no cached list
            // always re-orders. A different count means the pad list itself changed.
            if (cached == null || now == null || cached.Count != now.Count) return false;
            for (int i = 0; i < now.Count; i++)
            {
                // Compared by position, so the same states in a different pad order count as a
                // change.
                if (cached[i] != now[i]) return false;
            }
            return true;
        }
    }
}
