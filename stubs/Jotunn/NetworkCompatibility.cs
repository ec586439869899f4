// Stand-in for the Jotunn library's network compatibility attribute (Jotunn.Utils): only the members this plug-in calls.
using System;

namespace Jotunn.Utils
{
    /// <summary>Who must run the plug-in in a networked session.</summary>
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod,
    }

    /// <summary>How much of the version number peers must share.</summary>
    public enum VersionStrictness
    {
        Minor,
    }

    /// <summary>Declares what a plug-in asks of its peers' copies (one process here, so nothing checks it).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion)
        {
        }
    }
}
