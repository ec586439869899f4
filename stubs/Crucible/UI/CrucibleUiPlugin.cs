// Stand-in for the Crucible framework's UI plug-in (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
namespace ZalraRia.Cyribex.Crucible.UI
{
    public static class CrucibleUiPlugin
    {
        /// <summary>Whether the kit's UI runs in this process.</summary>
        public static bool Active { get; private set; }

        /// <summary>The language the kit shows.</summary>
        public static string Language => CyribexLanguages.Current;

        /// <summary>Begins with a fresh canvas and no notices; an inactive UI has neither.</summary>
        internal static void Start(bool active)
        {
            Active = active;
            KitCanvas.Start(active);
            KitNotices.Clear();
        }
    }
}
