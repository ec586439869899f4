using System.IO;
using ZalraRia.Threshold.Host;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ThresholdTests.Host;

/// <summary>A host session in a fresh settings folder, stopped at the end of the test.</summary>
public abstract class HostTest : IDisposable
{
    protected readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "threshold-" + Guid.NewGuid().ToString("N"));
    private HostSession session;

    protected string ConfigFile => Path.Combine(ConfigFolder, "com.cyribex.threshold.cfg");

    protected HostSession Start(bool headless = false, bool crucibleReady = true)
        => Start(new HostOptions { Headless = headless, CrucibleReady = crucibleReady });

    /// <summary>Starts with the given start options, in this test's settings folder.</summary>
    protected HostSession Start(HostOptions options)
    {
        session?.Dispose();
        options.ConfigFolder = ConfigFolder;
        session = new HostSession(options);
        return session;
    }

    /// <summary>Runs the typed lines in order and returns all they printed.</summary>
    protected string Run(params string[] lines) => string.Concat(lines.Select(session.Run));

    public void Dispose()
    {
        session?.Dispose();
        if (Directory.Exists(ConfigFolder))
            Directory.Delete(ConfigFolder, true);
    }
}
