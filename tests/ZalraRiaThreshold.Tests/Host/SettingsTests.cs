/*
 * Exercises the settings layer: importing from two other portal plugins' config files with a
 * preview then apply, stepping aside when conflicting plugins are loaded, server-locked player
 * settings, migration of an old input default, and switching off on a client whose server lacks
 * required plugins. Tests write source files into ConfigFolder through Source and read back
 * ConfigFile and the .bak backups to see what an apply wrote. Count lets a test prove a log line
 * appears exactly once across a start and the seconds after it.
 */
using System.IO;
using System.Text.RegularExpressions;
using HarmonyLib;
using ZalraRia.Threshold.Conversion;
using ZalraRia.Threshold.Host;
using ZalraRia.Threshold.Runtime;

namespace ThresholdTests.Host;

public class SettingsTests : HostTest
{
    /// <summary>
    /// Writes a source plugin's config under the file name its import class declares, where the
    /// preview reads it.
    /// </summary>
    private void Source(string fileName, string text) => File.WriteAllText(Path.Combine(ConfigFolder, fileName), text);

    /// <summary>
    /// Regex.Escape makes brackets, colons and dots match literally; without it a part such as
    /// "[Info:Threshold]" would be read as a character class.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void ImportsFromWayfareAndPortalSelectorWithABackupAndTheMarker()
    {
        Start();
        // Each source's own key names are mapped onto this plugin's numbered sections, for example
        // General.Teleport Mode onto 1 - General.Teleport Mode.
        Source(WayfareImport.FileName, "[General]\nTeleport Mode = TargetTeleport\n");
        // RespectTeleportRestrictions = false comes in inverted as Ignore Teleport Restrictions =
        // true under 9 - Cheats, and the language line is reported as not imported; the cheat and
        // the map label make up the 2 settings counted.
        Source(PortalSelectorImport.FileName, "[General]\nRespectTeleportRestrictions = false\n[Map]\nShowMapLabels = false\n[UI]\nLanguage = German\n");

        string wayfare = Run("import Wayfare preview", "import Wayfare apply", "show");
        string selector = Run("import PortalSelector preview", "import PortalSelector apply", "show");

        Assert.Contains("Set 1 - General.Teleport Mode = TargetTeleport", wayfare);
        Assert.Contains("notice: Imported 1 settings from Wayfare.", wayfare);
        Assert.Contains("The language setting is not imported", selector);
        Assert.Contains("Ignoring teleport restrictions is a cheat here", selector);
        Assert.Contains("Set 9 - Cheats.Ignore Teleport Restrictions = true", selector);
        Assert.Contains("Set 5 - Map.Show Map Labels = false", selector);
        Assert.Contains("notice: Imported 2 settings from PortalSelector.", selector);
        // The file holds both imports and a marker naming the sources in the order they were
        // applied.
        string file = File.ReadAllText(ConfigFile);
        Assert.Contains("Teleport Mode = TargetTeleport", file);
        Assert.Contains("Show Map Labels = false", file);
        Assert.Contains("Imported From = Wayfare;PortalSelector", file);
        // Each apply made one backup, so two applies leave two .bak files.
        Assert.Equal(2, Directory.GetFiles(ConfigFolder, "com.cyribex.threshold.cfg.*.bak").Length);
    }

    [Fact]
    public void AStalePreviewIsRefused()
    {
        Start();
        Source(WayfareImport.FileName, "[General]\nTeleport Mode = Default\n");

        // Changing any setting between preview and apply refuses the apply.
        string settingChanged = Run("import Wayfare preview", "set Sort = Distance", "import Wayfare apply");
        // The source file is rewritten after the preview, so the apply after it finds its preview
        // out of date.
        string fileChanged = Run("import Wayfare preview", "wait 0.1");
        Source(WayfareImport.FileName, "[General]\nTeleport Mode = TargetTeleport\n");
        fileChanged += Run("import Wayfare apply");

        Assert.Contains("refused: Threshold settings changed after Preview; preview again.", settingChanged);
        Assert.Contains("refused: A configuration file changed after Preview; preview again.", fileChanged);
        // Both applies were refused, so the file keeps the Map value it started with and no backup
        // was made.
        Assert.Contains("Teleport Mode = Map", File.ReadAllText(ConfigFile));
        Assert.Empty(Directory.GetFiles(ConfigFolder, "*.bak"));
    }

    [Fact]
    public void AMissingOrEmptySourceIsRefused()
    {
        Start();

        // With no source file the preview is refused; a file holding only sections the import
        // ignores is refused as empty.
        string missing = Run("import PortalSelector preview");
        Source(PortalSelectorImport.FileName, "[Other]\nSomething = 1\n");
        string empty = Run("import PortalSelector preview");

        Assert.Contains("refused: PortalSelector cannot be previewed now.", missing);
        Assert.Contains("refused: PortalSelector's configuration holds no setting Threshold imports.", empty);
    }

    [Fact]
    public void StepsAsideForPortalModsInTheLoader()
    {
        // Both source plugins are reported to the loader here.
        var session = Start(new HostOptions { Plugins = { WayfareImport.SourceGuid, PortalSelectorImport.SourceGuid } });

        string shown = Run("wait 1", "show");

        // The notice names the plugins in a different order than they were added, and afterwards
        // no patches remain and no module is active.
        Assert.Contains("Threshold steps aside for PortalSelector and Wayfare.", session.StartLog);
        Assert.Contains("notice: Threshold steps aside for PortalSelector and Wayfare.", shown);
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
        Assert.False(ThresholdModules.Active());
    }

    [Fact]
    public void WithTeleportEverythingTheExtrasStandDownWhileRoutingStays()
    {
        // With this plugin present, routing and its patches stay while tames and listed items are
        // left to it, even once both are switched on.
        Start(new HostOptions { Plugins = { "odinplus.TeleportEverything" } });

        string shown = Run("set Bring Tames = true", "set Teleport Listed Items = true", "show");

        Assert.Contains("notice: TeleportEverything is installed: Threshold leaves tames and listed items to it.", shown);
        Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
        Assert.True(ThresholdModules.PortalRoutingActive());
        Assert.False(ThresholdModules.ExtrasActive());
    }

    [Fact]
    public void TheHostCarriesTheValuesOfLockedPlayerSettings()
    {
        Start();

        // The lock list is given with Map before Picker, yet the stored values are sorted by key
        // and written as key=value pairs joined by ';'. Sort carries its current value, Name.
        Run("set Locked Player Settings = 5 - Map.Show Map Labels, 4 - Picker.Sort", "set Show Map Labels = false", "wait 1");

        Assert.Contains("Locked Player Values = 4 - Picker.Sort=Name;5 - Map.Show Map Labels=false", File.ReadAllText(ConfigFile));
    }

    [Fact]
    public void AClientReadsTheServersLockedValuesUntilTheServerDropsThem()
    {
        // Client mode: the sync commands stand for values sent by the server.
        Start(new HostOptions { Client = true });

        string locked = Run("sync 1 - General.Locked Player Settings = 5 - Map.Show Map Labels",
            "sync 1 - General.Locked Player Values = 5 - Map.Show Map Labels=false", "get Show Map Labels");
        string released = Run("sync 1 - General.Locked Player Settings =", "get Show Map Labels");

        // While locked, get shows the server's value and notes the file's own value in
        // parentheses; once the server sends an empty lock list, the file's true is read again.
        Assert.Contains("5 - Map.Show Map Labels = false (this file: true)", locked);
        Assert.Contains("5 - Map.Show Map Labels = true\n", released);
    }

    [Fact]
    public void CheatsTakeTheirSafeValueWhileTheServerLocksThem()
    {
        // As host, the file is given true for both cheats.
        Start();
        string own = Run("set Ignore Teleport Restrictions = true", "set Teleport Listed Items = true",
            "get Ignore Teleport Restrictions", "get Teleport Listed Items");
        // Restarted as a client on the same file with no sync, both cheats read false while the
        // file still holds true.
        Start(new HostOptions { Client = true });
        string locked = Run("get Ignore Teleport Restrictions", "get Teleport Listed Items");

        foreach (string cheat in new[] { "Ignore Teleport Restrictions", "Teleport Listed Items" })
        {
            Assert.Contains("9 - Cheats." + cheat + " = true\n", own);
            Assert.Contains("9 - Cheats." + cheat + " = false (this file: true)", locked);
        }
    }

    [Fact]
    public void AnOldFileGetsTheNewPortalPinsKeyDefaultAndKeepsACustomisedOne()
    {
        // The file is written before the start so that it holds only the old default P for this
        // key.
        Directory.CreateDirectory(ConfigFolder);
        File.WriteAllText(ConfigFile, "[5 - Map]\nPortal Pins Key = P\n");
        var session = Start();
        // The unchanged old default is replaced by the new one, which is empty.
        string migrated = Run("get Portal Pins Key");
        // The session is stopped before the file is rewritten with a customised O, which is then
        // kept and written back.
        session.Stop();
        File.WriteAllText(ConfigFile, "[5 - Map]\nPortal Pins Key = O\n");
        Start();
        string kept = Run("get Portal Pins Key");

        Assert.Contains("Moved unchanged old input defaults to the new defaults: 5 - Map.Portal Pins Key.", session.StartLog);
        Assert.Contains("5 - Map.Portal Pins Key = \n", migrated);
        Assert.Contains("5 - Map.Portal Pins Key = O\n", kept);
        Assert.Contains("Portal Pins Key = O", File.ReadAllText(ConfigFile));
    }

    [Fact]
    public void OnAClientWhoseServerLacksThePlugInOrCrucibleTheProductIsOffWithItsNoticeOnce()
    {
        // The client's server is given without this plugin's own Guid, and the second session
        // without the crucible Guid.
        var session = Start(new HostOptions { Client = true, ServerWithout = { Plugin.Guid } });
        string noThreshold = session.StartLog + Run("wait 1", "show");
        bool active = ThresholdModules.Active();
        session = Start(new HostOptions { Client = true, ServerWithout = { "com.cyribex.crucible" } });
        string noCrucible = session.StartLog + Run("wait 1", "show");

        Assert.False(active);
        // Each notice appears exactly once across the start log and one second of running, and it
        // is also shown in the game.
        Assert.Equal(1, Count(noThreshold, "[Info:Threshold] Threshold is off: Threshold must be installed"));
        Assert.Contains("notice: Threshold is off: Threshold must be installed", noThreshold);
        Assert.Equal(1, Count(noCrucible, "[Info:Threshold] Threshold is off: Crucible must be installed"));
        Assert.Contains("notice: Threshold is off: Crucible must be installed", noCrucible);
    }
}
