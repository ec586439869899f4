using System;
using System.Collections.Generic;
using System.IO;

namespace ZalraRia.Threshold.Host;

/// <summary>How the host starts: with or without UI and a local player, and where the settings live.</summary>
public sealed class HostOptions
{
    public bool Headless { get; set; }
    public string ConfigFolder { get; set; } = Path.Combine(Environment.CurrentDirectory, "config");
    public bool CrucibleReady { get; set; } = true;
    /// <summary>Start as a client of a server (that this process plays), not as server and player.</summary>
    public bool Client { get; set; }
    /// <summary>Other plug-ins' ids present in the loader.</summary>
    public List<string> Plugins { get; set; } = new List<string>();
    /// <summary>Plug-in ids (Crucible's or a product's) the client's server does not run.</summary>
    public List<string> ServerWithout { get; set; } = new List<string>();
    public List<string> PortalPrefabs { get; set; } = new List<string>();

    public static HostOptions Parse(string[] args)
    {
        var options = new HostOptions();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--headless":
                    options.Headless = true;
                    break;
                case "--portal" when i + 1 < args.Length:
                    options.PortalPrefabs.Add(args[++i]);
                    break;
                case "--plugin" when i + 1 < args.Length:
                    options.Plugins.Add(args[++i]);
                    break;
                case "--client":
                    options.Client = true;
                    break;
                case "--server-without" when i + 1 < args.Length:
                    options.Client = true;
                    options.ServerWithout.Add(args[++i]);
                    break;
                case "--config" when i + 1 < args.Length:
                    options.ConfigFolder = Path.GetFullPath(args[++i]);
                    break;
                default:
                    throw new ArgumentException("unknown option: " + args[i]);
            }
        }
        return options;
    }
}
