/*
 * Tests turning other config text into an import plan of setting items and notes, writing the
 * chosen values with an import marker, and the parsing underneath. Items renders each item as
 * "id=value".
 */
namespace ThresholdTests.Core;

public class ImportTests
{
    private static string[] Items(ImportPlan plan) => plan.Items.Select(i => i.Setting.Id + "=" + i.Value).ToArray();

    [Fact]
    public void PortalSelector_settings_map()
    {
        var plan = PortalSelectorImport.Plan("[General]\r\nPortalPrefabs = portal, portal_stone ,portal_wood\nReturnToMain = UnpairedOnly\n"
            + "RespectTeleportRestrictions = FALSE\n[Map]\nUseGameMap = false\nShowMapLabels = yes\n[UI]\nLanguage = X\nUseGameFont = true");
        // FALSE is read regardless of case and inverted into Ignore Teleport Restrictions=true.
        // ShowMapLabels = yes yields no item and no note.
        Assert.Equal(new[] { "1 - General.Portal Prefabs=", "2 - Hubs.Return To Hub=UnpairedOnly",
            "9 - Cheats.Ignore Teleport Restrictions=true", "5 - Map.Use Game Map=false" }, Items(plan));
        // Notes for the individual items come first, and HubNotFound comes last.
        Assert.Equal(new[] { ImportNote.CheatAppliesWhereAllowed, ImportNote.LanguageNotImported, ImportNote.FontNotImported, ImportNote.HubNotFound }, plan.Notes);
    }

    [Fact]
    public void PortalSelector_bad_values_are_noted()
    {
        var plan = PortalSelectorImport.Plan("# c\n[General]\nPortalPrefabs = a, b,a\nReturnToMain = 1\nReturnToMain = Off\nRespectTeleportRestrictions = true");
        // Duplicate prefabs keep their first order. Neither ReturnToMain value becomes an item,
        // and one InvalidValue note is raised. A false Ignore setting adds no cheat note.
        Assert.Equal(new[] { "1 - General.Portal Prefabs=a,b", "9 - Cheats.Ignore Teleport Restrictions=false" }, Items(plan));
        Assert.Equal(new[] { ImportNote.InvalidValue, ImportNote.HubNotFound }, plan.Notes);
        // Text with only a comment gives no notes at all.
        Assert.Empty(PortalSelectorImport.Plan("# only a comment").Notes);
    }

    [Fact]
    public void Import_writes_the_marker_if_any()
    {
        var values = PortalSelectorImport.Settings(PortalSelectorImport.Plan("[Map]\nShowMapLabels = true"), "Wayfare");
        // The marker appends PortalSelector to the existing Wayfare value.
        Assert.Equal(new Dictionary<string, string> { ["5 - Map.Show Map Labels"] = "true", ["Internal.Imported From"] = "Wayfare;PortalSelector" }, values);
        // An empty plan writes nothing, not even the marker.
        Assert.Empty(PortalSelectorImport.Settings(PortalSelectorImport.Plan(""), "x"));
        var lines = PortalSelectorImport.PreviewLines(PortalSelectorImport.Plan("[Map]\nShowMapLabels = true"), "", n => n.ToString());
        // Notes come first through the given formatter, then the Set lines. With no existing
        // marker, the marker is just PortalSelector.
        Assert.Equal(new[] { "HubNotFound", "Set 5 - Map.Show Map Labels = true", "Set Internal.Imported From = PortalSelector" }, lines);
    }

    [Theory]
    [InlineData("[General]\nTeleport Mode = TargetTeleport", "1 - General.Teleport Mode=TargetTeleport", null)]
    [InlineData("[General]\nTeleport Mode = targetteleport", null, ImportNote.InvalidValue)]
    [InlineData("[General]\nTeleport Mode = 1", null, ImportNote.InvalidValue)]
    [InlineData("[Other]\nTeleport Mode = Map", null, null)]
    public void Wayfare_imports_only_an_exact_teleport_mode(string text, string item, ImportNote? note)
    {
        var plan = WayfareImport.Plan(text);
        Assert.Equal(item == null ? Array.Empty<string>() : new[] { item }, Items(plan));
        Assert.Equal(note == null ? Array.Empty<ImportNote>() : new[] { note.Value }, plan.Notes);
    }

    [Fact]
    public void Config_text_is_parsed()
    {
        var entries = SourceConfig.Parse("Top = 1\n# note = 2\n[ A ]\r\nno equals\n= empty\nK = v=w # x\r\n");
        // Keys before any section get "" as their section. Section names are trimmed. Lines with
        // no "=" or an empty key are skipped. The value is split at the first "=" and keeps a
        // trailing "# x".
        Assert.Equal(new[] { ("", "Top", "1"), ("A", "K", "v=w # x") }, entries.Select(e => (e.Section, e.Key, e.Value)));
    }

    [Fact]
    public void The_marker_lists_each_source_once()
    {
        // Blank parts are dropped, parts are trimmed, and each source appears once in first-seen
        // order.
        Assert.Equal("A;B", ImportMarker.Add("A; ;A", " B "));
        Assert.Equal("A;B", ImportMarker.Add("A;B", "A"));
    }
}
