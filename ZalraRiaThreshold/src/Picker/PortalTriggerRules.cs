namespace ZalraRia.Threshold.Picker
{
    /// <summary>
    /// When a portal prompt may take a standing player away again.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The distance to the portal centre is measured whether the player is inside it, standing on it,
    /// or anywhere in the open, and that gap means something different in each state. Inside a footprint
    /// wider than one the gap is wide open the whole time the player is in it, so reading it as a walk
    /// away escapes a prompt the moment the player arrives.
    /// </para>
    /// <para>
    /// So the margin isn't fixed. It starts from the gap the attempt began at, and a little more, so a
    /// player already inside the footprint has some way to walk about before the escape applies.
    /// </para>
    /// </remarks>
    public static class PortalTriggerRules
    {
        /// <summary>
        /// The extra distance, in units, that counts as walking away once a player's gap to the portal
        /// centre has opened beyond how it began.
        /// </summary>
        public const float ExitMargin = 1f;

        /// <summary>
        /// True once a player has walked off a portal.
        /// </summary>
        /// <param name="openGap">
        /// The gap to the portal centre where this attempt began; an unknown, negative or infinite gap
        /// counts as zero.
        /// </param>
        /// <param name="gap">The gap to the portal centre right now.</param>
        /// <remarks>
        /// Measured from where the player started rather than from a fixed number: the better question
        /// is "have they moved away since" than "are they still inside the footprint", because the
        /// footprint already said yes and was why the prompt opened at all.
        /// </remarks>
        public static bool Left(float openGap, float gap)
        {
            // An unmeasurable current gap never counts as leaving, so a bad reading cannot close a
            // prompt.
            if (float.IsNaN(gap)) return false;
            // An unusable starting gap falls back to zero. With openGap 2.5 the player leaves only
            // past 3.5; with NaN, past 1.
            float baseline = !float.IsNaN(openGap) && openGap >= 0f && !float.IsInfinity(openGap) ? openGap : 0f;
            // Strictly greater: standing exactly at baseline plus margin still counts as on the
            // portal.
            return gap > baseline + ExitMargin;
        }
    }
}
