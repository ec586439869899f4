// Stand-in for the Crucible framework's step-aside declarations (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>Another plug-in a product gives way to when it is loaded.</summary>
    public sealed record SourceMod(string Guid, string Name);

    /// <summary>The declared source plug-ins, by product.</summary>
    public sealed class StepAsideRegistry
    {
        private readonly Dictionary<string, List<SourceMod>> declared =
            new Dictionary<string, List<SourceMod>>(StringComparer.Ordinal);

        public IEnumerable<SourceMod> Declared(string productGuid)
        {
            List<SourceMod> sources;
            return declared.TryGetValue(productGuid, out sources) ? sources : Enumerable.Empty<SourceMod>();
        }

        internal void Declare(string productGuid, IEnumerable<SourceMod> sources)
        {
            List<SourceMod> list;
            if (!declared.TryGetValue(productGuid, out list))
                declared.Add(productGuid, list = new List<SourceMod>());
            list.AddRange(sources);
        }

        /// <summary>True when a declared source plug-in is loaded.</summary>
        internal bool ShouldYield(string productGuid)
            => Declared(productGuid).Any(source => Chainloader.PluginInfos.ContainsKey(source.Guid));
    }

    public static class CyribexStepAside
    {
        public static void Declare(string productGuid, string productName, IEnumerable<SourceMod> sources)
            => Plugin.Services.StepAside.Declare(productGuid, sources);

        public static bool ShouldYield(string productGuid) => Plugin.Services.StepAside.ShouldYield(productGuid);
    }
}
