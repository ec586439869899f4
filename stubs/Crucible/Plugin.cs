// Stand-in for the Crucible framework's core plug-in (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>
    /// The framework's entry point in one process that is both server and player. The host calls
    /// Start before it loads any product; every Start begins from fresh services and a new session.
    /// </summary>
    public static class Plugin
    {
        private static long generations;

        internal const string Guid = "com.cyribex.crucible";

        public static bool IsReady { get; private set; }
        public static CrucibleServices Services { get; private set; }
        public static SessionSnapshot Session { get; private set; }
        public static RequestClient RequestClient { get; private set; }

        /// <summary>
        /// Starts the framework (and its UI where the process allows UI) with a new session; a
        /// client's server may lack the framework or some products.
        /// </summary>
        public static void Start(SessionRole role = SessionRole.Host, long worldId = 1, params string[] serverWithout)
        {
            Services = new CrucibleServices();
            RequestClient = new RequestClient(Services.Operations);
            Session = new SessionSnapshot(++generations, role, worldId, role == SessionRole.Client ? serverWithout : new string[0]);
            UI.CrucibleUiPlugin.Start(CyribexHeadless.AllowsUi);
            IsReady = true;
        }

        /// <summary>Unloads the framework: products see it as not ready, and its UI as inactive.</summary>
        public static void Stop()
        {
            IsReady = false;
            UI.CrucibleUiPlugin.Start(false);
        }
    }
}
