namespace ZalraRia.Threshold.Portals
{
    /// <summary>
    /// When the next position report may go out. A fresh request always goes out at once;
    /// otherwise a report is due every five seconds while the map is open and every minute when not.
    /// </summary>
    public sealed class PortalAskSchedule
    {
        public const double OpenSeconds = 5.0;
        public const double IdleSeconds = 60.0;

        /// <summary>
        /// Negative infinity makes the first check due even without a request.
        /// </summary>
        private double last = double.NegativeInfinity;
        private bool requested = true;

        /// <summary>A report was asked for, so answer on the next check.</summary>
        public void Request()
        {
            requested = true;
        }

        public bool Due(double time, bool open)
        {
            // A pending request wins regardless of time.
            return requested || time >= last + (open ? OpenSeconds : IdleSeconds);
        }

        public void Sent(double time)
        {
            requested = false;
            last = time;
        }

        /// <summary>Forget the last report, so the next check reports at once.</summary>
        public void Reset()
        {
            requested = true;
            last = double.NegativeInfinity;
        }
    }
}
