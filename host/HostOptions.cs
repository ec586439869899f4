using System;
using System.IO;

namespace ZalraRia.Threshold.Host;

/// <summary>How the host starts: with or without UI and a local player, and where the settings live.</summary>
public sealed class HostOptions
{
    public bool Headless { get; set; }
    public string ConfigFolder { get; set; } = Path.Combine(Environment.CurrentDirectory, "config");
    public bool CrucibleReady { get; set; } = true;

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
