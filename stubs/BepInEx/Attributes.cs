// Stand-in for the BepInEx loader's plug-in attributes (BepInEx): only the members this plug-in calls.
using System;

namespace BepInEx
{
    /// <summary>Names a plug-in; its GUID also names the plug-in's .cfg file.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.Parse(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    /// <summary>Another plug-in this one needs, at least at the given version (the host loads them all, so nothing checks it).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        {
        }
    }
}
