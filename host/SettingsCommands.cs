using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Managers;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Conversion;
using ZalraRia.Threshold.Runtime;

namespace ZalraRia.Threshold.Host;

// The settings seen from outside the player's hands: Crucible's converter screen, the values a server
// synchronises to its client, and what a setting reads as now.
public sealed partial class HostSession
{
    public const long ServerPeerId = 1000;

    // The document each conversion's last preview showed, as the converter screen keeps it.
    private readonly Dictionary<string, object> previews = new Dictionary<string, object>(StringComparer.Ordinal);

    // As Crucible's converter screen: Preview shows the registered conversion's document, Apply hands
    // that document back with every item chosen and a backup.
    [HostCommand("import", "<Wayfare|PortalSelector> <preview|apply>")]
    private void Import(string[] args)
    {
        string id = args.Length < 2 ? null : new[] { WayfareImport.RegistrationId, PortalSelectorImport.RegistrationId }
            .FirstOrDefault(r => string.Equals(r, "threshold." + args[0], StringComparison.OrdinalIgnoreCase));
        if (id == null || (args[1] != "preview" && args[1] != "apply"))
            throw new ArgumentException("a source and preview or apply are needed");
        try
        {
            if (args[1] == "preview")
                Console.WriteLine(previews[id] = CyribexConversion.Preview(id));
            else
                Console.WriteLine(CyribexConversion.Apply(id, previews.GetValueOrDefault(id)));
        }
        catch (Exception e)
        {
            Console.WriteLine("refused: " + e.Message);
        }
        Frames(1);
    }

    // What the server's configuration synchronisation delivers to this client: one value, then the
    // event that tells the plug-ins whose values arrived.
    [HostCommand("sync", "<Section.Key> = <value>")]
    private void Sync(string[] args)
    {
        string[] parts = string.Join(" ", args).Split('=', 2);
        int dot = parts[0].IndexOf('.');
        if (!Options.Client || parts.Length < 2 || dot < 0 || Plugin == null)
            throw new ArgumentException("a client, a setting and a value are needed");
        ConfigEntryBase entry;
        object value;
        try
        {
            entry = Plugin.Config[new ConfigDefinition(parts[0].Substring(0, dot), parts[0].Substring(dot + 1))];
            value = TomlTypeConverter.ConvertToValue(parts[1].Trim(), entry.SettingType);
        }
        catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is ArgumentException)
        {
            throw new ArgumentException("no such setting or value: " + e.Message);
        }
        CyribexConfig.Synchronise(entry, value);
        SynchronizationManager.ConfigurationSynchronized(new[] { ZalraRia.Threshold.Runtime.Plugin.Guid });
        Console.WriteLine("the server's " + entry.Definition + " = " + TomlTypeConverter.ConvertToString(value, entry.SettingType));
        Frames(1);
    }

    // The value the plug-in reads now, and the file's own where they differ.
    [HostCommand("get", "<Section.Key or Key>")]
    private void Get(string[] args)
    {
        ThresholdSetting setting = Setting(string.Join(" ", args));
        ThresholdConfig settings = ZalraRia.Threshold.Runtime.Plugin.Settings
            ?? throw new ArgumentException("the plug-in is not running");
        ConfigEntryBase entry = settings.Entry(setting);
        object value = setting.IsShortcut
            ? settings.Shortcut((ThresholdSetting<string>)setting)
            : typeof(ThresholdConfig).GetMethod(nameof(ThresholdConfig.Get)).MakeGenericMethod(setting.ValueType)
                .Invoke(settings, new object[] { setting });
        string text = TomlTypeConverter.ConvertToString(value, entry.SettingType);
        Console.WriteLine(setting.Id + " = " + text + (text == entry.GetSerializedValue() ? "" : " (this file: " + entry.GetSerializedValue() + ")"));
    }

    // A client's link to its server: the server's peer, connected.
    private void JoinServer(ZNet net)
    {
        ZNet.m_connectionStatus = Options.Client ? ZNet.ConnectionStatus.Connected : ZNet.ConnectionStatus.None;
        if (Options.Client)
            net.m_peers.Add(new ZNetPeer(new PeerSocket("server"), true) { m_uid = ServerPeerId });
    }
}
