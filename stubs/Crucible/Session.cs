// Stand-in for the Crucible framework's session state (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>The part this process plays in the session.</summary>
    public enum SessionRole
    {
        /// <summary>Server and player in one process.</summary>
        Host,
        Client,
    }

    /// <summary>One session as the framework sees it; a new session has a new generation.</summary>
    public sealed class SessionSnapshot
    {
        public SessionSnapshot(long generation, SessionRole role, long worldId, string[] serverWithout)
        {
            Generation = generation;
            Role = role;
            SessionId = Guid.NewGuid().ToString("N");
            WorldId = worldId;
            ServerWithout = serverWithout;
        }

        /// <summary>The plug-in ids (the framework's own or a product's) a client's server does not run.</summary>
        internal string[] ServerWithout { get; }

        public long Generation { get; }
        public SessionRole Role { get; }
        public string SessionId { get; }
        public long WorldId { get; }
        /// <summary>The authority has answered: in this one process the server is always at hand.</summary>
        public bool AuthorityReady => true;
        public bool IsAuthority => Role == SessionRole.Host;
    }
}
