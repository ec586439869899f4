using System;

namespace ZalraRia.Threshold.Host;

// Reads the player's actions as typed commands, one a line, and prints what the player would see.
// Options: --headless (a server process with no UI and no local player), --config <folder>.
public static class Program
{
    public static int Main(string[] args)
    {
        var options = HostOptions.Parse(args);
        using var session = new HostSession(options);
        Console.Write(session.StartLog);
        string line;
        while ((line = Console.ReadLine()) != null)
            Console.Write(session.Run(line));
        Console.Write(session.Stop());
        return 0;
    }
}
