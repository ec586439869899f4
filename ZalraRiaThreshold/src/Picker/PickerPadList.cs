using System.Collections.Generic;

namespace ZalraRia.Threshold.Picker
{
    /// <summary>
    /// The states of the picker's controls a gamepad moves through, in a form the picker can compare
    /// from one frame to the next.
    /// </summary>
    /// <remarks>
    /// The pad list is rebuilt when a state changes or when the list of controls changes. One type
    /// carries both conditions so the sites that read the value cannot disagree about the shape.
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
