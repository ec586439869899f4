/*
 * Checks how ThresholdSettings normalizes numbers, enums and text, and how the locked-settings
 * list is parsed. It also checks the LockedPlayerValues codec, which carries locked player values
 * as escaped key=value pairs. A server value reaches a player setting only when locking is on and
 * that setting is in the locked list.
 */
namespace ThresholdTests.Core;

using V = ZalraRia.Threshold.Config.LockedPlayerValues;
using S = ZalraRia.Threshold.Config.ThresholdSettings;

public class SettingsTests
{
    /// <summary>
    /// Setting ids are the numbered section and the key joined by a dot, which is the form
    /// ParseLocked and Compose match against.
    /// </summary>
    private const string Sort = "4 - Picker.Sort", Labels = "5 - Map.Show Map Labels";

    [Fact]
    public void Values_clamp_or_fall_back()
    {
        // MaxHubs clamps into 1 to 20, and StartZoom maps NaN to 1 and caps at 8. An undefined
        // TeleportMode falls back to Map. A boxed string is not taken as the enum, so ReturnToHub
        // stays Always.
        Assert.Equal((1, 20), (S.Hubs.MaxHubs.Normalize(0), S.Hubs.MaxHubs.Normalize(99)));
        Assert.Equal((1f, 8f), (S.Map.StartZoom.Normalize(float.NaN), S.Map.StartZoom.Normalize(9f)));
        Assert.Equal(TeleportMode.Map, S.General.TeleportMode.Normalize((TeleportMode)7));
        Assert.Equal(ReturnToHubMode.Always, S.Hubs.ReturnToHub.NormalizeBoxed("Off"));
    }

    [Fact]
    public void Text_values_normalize()
    {
        // Entries are trimmed, empty ones dropped and repeats removed case-sensitively, keeping
        // first-seen order.
        Assert.Equal("a,b,A", S.General.PortalPrefabs.Normalize(" a, b,,a,A "));
        Assert.Equal(("Coal", "GreydwarfEye"), (S.Fuel.FuelItem.Normalize(" Coal "), S.Fuel.FuelItem.Normalize("Bad:Item")));
        // Spaces around names and counts are removed and 010 becomes 10. A single zero count
        // rejects the whole recipe in favour of its default.
        Assert.Equal("Stone:10,Wood_2:2", S.SeaGates.PillarRecipe.Normalize(" Stone : 010,Wood_2:2"));
        Assert.Equal(S.SeaGates.PillarRecipe.Default, S.SeaGates.PillarRecipe.Normalize("Stone:10,Wood:0"));
    }

    /// <summary>
    /// General and internal ids, unknown names and repeats are dropped. The result comes out in a
    /// fixed order, not the input order.
    /// </summary>
    [Fact]
    public void Only_player_settings_lock()
        => Assert.Equal(new[] { Sort, "4 - Picker.Tag Edit Key", Labels },
            S.ParseLocked($" {Labels}, 1 - General.Enabled, Internal.Imported From,4 - Picker.Tag Edit Key, Nope,{Sort},{Sort}"));

    [Fact]
    public void Locked_values_escape_separators_and_round_trip()
    {
        var values = new Dictionary<string, string> { ["a;b"] = "x=y\\", ["c"] = "" };
        // A backslash escapes ';', '=' and itself, and an empty value still writes its '='.
        Assert.Equal(@"a\;b=x\=y\\;c=", V.Encode(values));
        Assert.Equal(values, V.Decode(V.Encode(values)));
    }

    [Fact]
    public void Decode_drops_broken_pairs()
        => Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["b"] = "3" }, V.Decode(@"none;=v;a=1;a=2; b =3;c=x\"));

    [Fact]
    public void Compose_locked_values()
    {
        // Ids that are not player settings, or whose lookup returns null, are left out.
        string text = V.Compose($"{Labels},1 - General.Enabled,{Sort},4 - Picker.Highlight Stone Portals",
            id => id == Sort ? "Distance" : id == Labels ? "false" : null);
        Assert.Equal($"{Sort}=Distance;{Labels}=false", text);
    }

    [Fact]
    public void Server_value_applies_when_locked()
    {
        var locked = new[] { Sort };
        var stored = new Dictionary<string, string> { [Sort] = "Distance", [Labels] = "false" };
        // The stored value applies only when locking is on and the id is locked. Labels has a
        // stored value but is not locked.
        Assert.Equal("Distance", V.ServerText(Sort, true, locked, stored));
        Assert.Null(V.ServerText(Sort, false, locked, stored));
        Assert.Null(V.ServerText(Labels, true, locked, stored));
    }
}
