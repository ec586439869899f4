/*
 * Checks the plugin's start and teardown through the host. A normal start registers, writes every
 * settings section, loads English text and applies patches. A value edited in the file is read on
 * the next start. A start with crucibleReady false is refused and leaves nothing behind. Teardown
 * removes every patch, and a headless start creates no UI.
 */
using System.IO;
using HarmonyLib;
using ZalraRia.Threshold.Localization;
using ZalraRia.Threshold.Runtime;

namespace ThresholdTests.Host;

public class StartTests : HostTest
{
    [Fact]
    public void StartsRegisteredWithEverySectionWrittenAndEnglishText()
    {
        var session = Start();

        Assert.Contains("Threshold registered", session.StartLog);
        Assert.True(Plugin.Ready);
        string file = File.ReadAllText(ConfigFile);
        // Every distinct section across all settings must appear as a [section] header in the
        // written file.
        Assert.All(ThresholdSettings.All.Select(s => s.Section).Distinct(), section => Assert.Contains("[" + section + "]", file));
        Assert.Equal("Destinations", ThresholdText.Text(ThresholdTextKeys.PickerTitle));
        Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
    }

    [Fact]
    public void ASettingEditedInTheFileIsReadOnTheNextStart()
    {
        Start().Stop();
        // The session is stopped first, and the default Map is then replaced by TargetTeleport
        // directly in the file.
        File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace("Teleport Mode = Map", "Teleport Mode = TargetTeleport"));

        Start();

        Assert.Equal(TeleportMode.TargetTeleport, Plugin.Settings.Get(ThresholdSettings.General.TeleportMode));
    }

    [Fact]
    public void WithoutCrucibleTheStartIsRefusedAndTornDown()
    {
        // With crucibleReady false the start is rejected: Ready is false, Settings is null and no
        // patch stays applied.
        var session = Start(crucibleReady: false);

        Assert.Contains("Threshold initialization rejected", session.StartLog);
        Assert.False(Plugin.Ready);
        Assert.Null(Plugin.Settings);
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
    }

    [Fact]
    public void TeardownLeavesNoPatchBehind()
    {
        var session = Start();
        session.Stop();

        Assert.False(Plugin.Ready);
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
    }

    [Fact]
    public void AHeadlessServerCreatesNoUi()
    {
        var session = Start(headless: true);

        Assert.Contains("no UI is created", session.StartLog);
        Assert.False(Plugin.AllowsUi);
    }
}
