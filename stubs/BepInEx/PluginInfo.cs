// Stand-in for the BepInEx loader's PluginInfo, Paths and Chainloader (BepInEx): only the members this plug-in calls.
using System.Collections.Generic;
using System.IO;

namespace BepInEx
{
    /// <summary>What the loader knows of one loaded plug-in.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    /// <summary>The loader's folders; the host sets them.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "config");
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>The loader's table of loaded plug-ins, keyed by GUID; the host fills it.</summary>
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
