// Stand-in for the BepInEx loader's ManualLogSource (BepInEx.Logging): only the members this plug-in calls.
using System;

namespace BepInEx.Logging
{
    /// <summary>A named log that writes each line to the console as "[Level:Source] text".</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level + ":" + SourceName + "] " + data);
        }
    }
}
