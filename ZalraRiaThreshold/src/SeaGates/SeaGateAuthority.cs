/*
 * Judges sea-gate network messages and records what a crew member does after a teleport attempt.
 * Landing and unpair reports are accepted from the server or from the owner or player they name.
 */
namespace ZalraRia.Threshold.SeaGates
{
    public readonly struct CrewTeleportDecision
    {
        public CrewTeleportDecision(int lastJump, bool decline, bool releaseHelm)
        {
            LastJump = lastJump;
            Decline = decline;
            ReleaseHelm = releaseHelm;
        }

        public int LastJump { get; }
        public bool Decline { get; }
        public bool ReleaseHelm { get; }

        public static CrewTeleportDecision AfterAttempt(int jumpId, bool teleported)
        {
            // On success the jump id is kept and the helm released; on failure the id resets to 0
            // and the jump is declined.
            return teleported ? new CrewTeleportDecision(jumpId, false, true) : new CrewTeleportDecision(0, true, false);
        }
    }

    public static class SeaGateAuthority
    {
        public static bool AcceptsLanding(bool fromServer, long sender, long senderPlayerId, long reportedPlayerId, long reportedOwner)
        {
            // A report naming no player is rejected even from the server. Otherwise the sender
            // must be the named owner, which must be nonzero, or its player id must match the
            // reported one.
            if (reportedPlayerId == 0) return false;
            if (fromServer) return true;
            if (reportedOwner != 0 && sender == reportedOwner) return true;
            return senderPlayerId != 0 && senderPlayerId == reportedPlayerId;
        }

        public static bool AcceptsUnpair(bool fromServer, long sender, long partnerOwner)
        {
            // An unpair is accepted from the server, or from the partner's nonzero owner.
            return fromServer || (partnerOwner != 0 && sender == partnerOwner);
        }
    }
}
