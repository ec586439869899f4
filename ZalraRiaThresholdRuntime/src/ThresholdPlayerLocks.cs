using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Config;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime
{

// The server carries ONE hidden managed list beside the visible Player Locks
// text the host wrote. This class follows its synchronise events, serves the
// server's value for each locked player option, and keeps those options
// tracked as blocked while they are locked.
public sealed class ThresholdPlayerLocks : IDisposable
{
    private const string Product = Plugin.Guid;

    // Past this length we drop rather than parse the string.
    private const int MaxText = 1 << 20;

    private readonly ConfigFile file;
    private readonly CyribexLog log;
    private readonly ConfigEntry<string> listEntry;
    private readonly ConfigEntry<string> carrier;
    private readonly Dictionary<string, ConfigEntryBase> locals;

    // Track only what is currently locked and release it the moment it no
    // longer is.
    private readonly HashSet<ConfigEntryBase> tracked = new HashSet<ConfigEntryBase>();

    // Debounce the refresh by a hair so a burst of changes settles first.
    private float next;
    private bool disposed;
    private readonly SyncReceipt receipt = new SyncReceipt();

    private IReadOnlyList<string> locks = Array.Empty<string>();
    private IReadOnlyDictionary<string, string> values = new Dictionary<string, string>();
    private string listText = "";
    private string valuesText = "";

    // Reference identity of one server synchronise, frozen with the session it
    // saw so a delayed receipt cannot validate a later epoch's values.
    private sealed class SyncReceipt
    {
        private ZNet network;
        private ZRpc server;
        private string epoch = "";
        private long world;

        internal void Observe()
        {
            network = ZNet.instance;
            server = network != null && !network.IsServer() ? network.GetServerRPC() : null;
            epoch = "";
            world = 0;
            if (server != null && server.IsConnected() && ZalraRia.Cyribex.Crucible.Plugin.IsReady)
            {
                SessionSnapshot s = ZalraRia.Cyribex.Crucible.Plugin.Session;
                if (s.Role == SessionRole.Client && !string.IsNullOrEmpty(s.SessionId))
                {
                    epoch = s.SessionId;
                    world = s.WorldId;
                }
            }
        }

        // The generation of the session the observed synchronise belongs to, or
        // -1 when the connection or session no longer matches it.
        internal long CurrentGeneration
        {
            get
            {
                if (!ZalraRia.Cyribex.Crucible.Plugin.IsReady || network == null || server == null || !server.IsConnected()
                    || !ReferenceEquals(network, ZNet.instance) || network.IsServer()
                    || !ReferenceEquals(server, network.GetServerRPC()))
                    return -1L;
                SessionSnapshot s = ZalraRia.Cyribex.Crucible.Plugin.Session;
                if (s.Role != SessionRole.Client || !s.AuthorityReady || s.WorldId == 0
                    || string.IsNullOrEmpty(s.SessionId))
                    return -1L;
                if (epoch.Length == 0)
                {
                    // Observed before the session had its id: freeze the first
                    // one seen; the next synchronise clears it.
                    epoch = s.SessionId;
                    world = s.WorldId;
                }
                if (epoch != s.SessionId || world != s.WorldId)
                    return -1L;
                return s.Generation;
            }
        }
    }

    public ThresholdPlayerLocks(ConfigFile file, ConfigEntry<string> listEntry, Dictionary<string, ConfigEntryBase> locals, CyribexLog log)
    {
        this.file = file;
        this.listEntry = listEntry;
        this.locals = locals;
        this.log = log;

        // Hidden: it is a managed carrier the host fills in, never a setting
        // anyone edits.
        carrier = CyribexConfig.BindHidden(
            file, "1 - General", "Locked Player Values", "",
            "Managed serialized server values for Locked Player Settings; do not edit.",
            ConfigScope.Configuration);

        file.SettingChanged += OnChanged;
        SynchronizationManager.OnConfigurationSynchronized += OnSynchronized;
        Refresh();
    }

    private void OnChanged(object sender, SettingChangedEventArgs args)
    {
        dirty = true;
    }

    private void OnSynchronized(object sender, ConfigurationSynchronizationEventArgs args)
    {
        if (args.UpdatedPluginGUIDs == null || !args.UpdatedPluginGUIDs.Contains(Product) || !ZalraRia.Cyribex.Crucible.Plugin.IsReady)
            return;
        receipt.Observe();
        dirty = true;
        Refresh();
    }

    // The server's values bind only on a client whose observed synchronise is
    // still Crucible's current generation and whose configuration comes from
    // the server.
    private bool ServerBinds()
    {
        return ZalraRia.Cyribex.Crucible.Plugin.IsReady
            && ZalraRia.Cyribex.Crucible.Plugin.Session.Role == SessionRole.Client
            && receipt.CurrentGeneration == ZalraRia.Cyribex.Crucible.Plugin.Session.Generation
            && CyribexAuthority.Decide(Product, ConfigScope.Configuration, true).Source == ConfigValueSource.Server;
    }

    // Re-apply the lock when the lock list or a displayed server config changes.
    // Debounced, since one lock edit produces a burst of setting changes.
    public void Tick()
    {
        if (disposed)
            return;
        float now = Time.unscaledTime;
        if (!dirty && now < next)
            return;
        next = now + 0.5f;
        Refresh();
    }

    // Reentrancy guard: amending the carrier raises SettingChanged while a
    // refresh is still running.
    private bool refreshing;

    // Set by setting changes and synchronisation; the next tick or read
    // refreshes.
    private bool dirty = true;

    private void Refresh()
    {
        if (disposed || refreshing)
            return;
        refreshing = true;
        try
        {
            dirty = false;
            // Only the host authors the carrier.
            if (ZalraRia.Cyribex.Crucible.Plugin.IsReady && ZalraRia.Cyribex.Crucible.Plugin.Session.Role != SessionRole.Client)
            {
                string composed = LockedPlayerValues.Compose(listEntry.Value, id =>
                {
                    return locals.TryGetValue(id, out var local) ? local.GetSerializedValue() : null;
                });
                if (composed != carrier.Value)
                    CyribexConfig.Amend(carrier, Product, ConfigScope.Configuration, composed);
            }

            string listText = CyribexConfig.Effective(listEntry, Product, ConfigScope.Configuration, "");
            if (listText != this.listText)
            {
                this.listText = listText;
                locks = listText.Length > MaxText
                    ? Array.Empty<string>()
                    : ThresholdSettings.ParseLocked(listText);
                int named = ThresholdSettings.NameList(listText).Split(
                    new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length;
                if (named > locks.Count)
                    log.Warning("Locked Player Settings: " + (named - locks.Count).ToString()
                        + " unknown or non-player entries ignored.");
            }

            // The server value list, decoded once rather than on every read.
            string valuesText = CyribexConfig.Effective(carrier, Product, ConfigScope.Configuration, "");
            if (valuesText != this.valuesText)
            {
                this.valuesText = valuesText;
                values = valuesText.Length > MaxText
                    ? new Dictionary<string, string>()
                    : LockedPlayerValues.Decode(valuesText);
            }

            // An option is blocked exactly while the server supplies its value.
            bool serverBinds = ServerBinds();
            foreach (KeyValuePair<string, ConfigEntryBase> pair in locals)
            {
                bool locked = LockedPlayerValues.ServerText(pair.Key, serverBinds, locks, values) != null;
                if (locked && tracked.Add(pair.Value))
                {
                    CyribexBlockedOptions.Untrack(pair.Value);
                    CyribexBlockedOptions.Track(Product, pair.Value, ConfigScope.Configuration, true);
                }
                else if (!locked && tracked.Remove(pair.Value))
                {
                    CyribexBlockedOptions.Untrack(pair.Value);
                }
            }
        }
        catch (Exception e)
        {
            log.Warning("Player setting lock refresh: " + e.GetType().Name + ": " + e.Message);
        }
        finally
        {
            refreshing = false;
        }
    }

    // Called in place of using the player's own value for a locked entry:
    // returns the server's value when it binds, otherwise the player's own.
    public T Effective<T>(ConfigEntry<T> entry, T own)
    {
        if (disposed)
            return own;
        if (dirty)
            Refresh();
        string match = LockedPlayerValues.ServerText(
            entry.Definition.Section + "." + entry.Definition.Key, ServerBinds(), locks, values);
        if (match == null)
            return own;
        try
        {
            object result = TomlTypeConverter.ConvertToValue(match, typeof(T));
            if (entry.Description.AcceptableValues != null && !entry.Description.AcceptableValues.IsValid(result))
                return (T)entry.DefaultValue;
            return (T)result;
        }
        catch (Exception)
        {
            return (T)entry.DefaultValue;
        }
    }

    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;
        file.SettingChanged -= OnChanged;
        SynchronizationManager.OnConfigurationSynchronized -= OnSynchronized;
        foreach (ConfigEntryBase entry in tracked)
            CyribexBlockedOptions.Untrack(entry);
        tracked.Clear();
    }
}
}
