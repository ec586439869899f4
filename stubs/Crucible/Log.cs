// Stand-in for the Crucible framework's CyribexLog (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using BepInEx.Logging;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>A product's log, written through its loader log source.</summary>
    public sealed class CyribexLog
    {
        private readonly ManualLogSource source;

        private CyribexLog(ManualLogSource source) => this.source = source;

        public static CyribexLog For(ManualLogSource source, string product) => new CyribexLog(source);

        public void Info(string text) => source.LogInfo(text);
        public void Warning(string text) => source.LogWarning(text);
        public void Error(string text) => source.LogError(text);
        public void Verbose(string text) => source.LogDebug(text);
        public void Debug(string text) => source.LogDebug(text);
    }
}
