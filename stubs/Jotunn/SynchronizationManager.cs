// Stand-in for the Jotunn library's configuration synchronisation (Jotunn.Managers, Jotunn.Utils): only the members this plug-in calls.
using System;
using System.Collections.Generic;

namespace Jotunn.Utils
{
    /// <summary>Which plug-ins' configuration the server has just sent.</summary>
    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public ConfigurationSynchronizationEventArgs(HashSet<string> updatedPluginGUIDs)
        {
            UpdatedPluginGUIDs = updatedPluginGUIDs;
        }

        public HashSet<string> UpdatedPluginGUIDs { get; }
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Utils;

    /// <summary>Tells plug-ins when server configuration arrived; the host raises it through ConfigurationSynchronized.</summary>
    public static class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        /// <summary>Raises OnConfigurationSynchronized for the given plug-in GUIDs.</summary>
        public static void ConfigurationSynchronized(IEnumerable<string> updatedPluginGUIDs)
        {
            OnConfigurationSynchronized?.Invoke(null,
                new ConfigurationSynchronizationEventArgs(new HashSet<string>(updatedPluginGUIDs)));
        }
    }
}
