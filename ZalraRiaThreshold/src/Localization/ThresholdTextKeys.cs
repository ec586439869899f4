/*
 * Gathers every translation key the client reads into one ordered list, each paired with how many
 * positional arguments its text takes. Most keys are string constants paired with explicit counts
 * in two hand-written tables, one for general keys and one for sea gate keys. The rest come from
 * enum value names: each name is turned into snake case behind a prefix such as "category_" or
 * "refusal_". All lists the general table first, then the sea gate table, then categories, access
 * modes, the three refusal enums and import notes in that order. The refusal sets leave out None,
 * and EditRefusal also leaves out any name HubRefusal already defines, since both would yield the
 * same "refusal_" key.
 */
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Picker;

namespace ZalraRia.Threshold.Localization;

// Every translation key Threshold uses, with the number of positional arguments each takes.
public static class ThresholdTextKeys
{
    /// <summary>
    /// These strings are the lookup keys themselves, so renaming a value changes which translation
    /// entry is read; each one also appears in Fixed with its argument count.
    /// </summary>
    public const string OffNoCrucible = "off_no_crucible";
    public const string OffNoThreshold = "off_no_threshold";
    public const string PortalEditNoReply = "portal_edit_no_reply";
    public const string StepAside = "step_aside";
    public const string TeleportEverythingStepAside = "te_step_aside";
    public const string ImportDone = "import_done";
    public const string CheatIgnoreTeleportRestrictions = "cheat_ignore_teleport_restrictions";
    public const string HoverWalkIn = "hover_walk_in";
    public const string HoverSetTag = "hover_set_tag";
    public const string HoverCycleMode = "hover_cycle_mode";
    public const string HoverHub = "hover_hub";
    public const string PickerTeleport = "picker_teleport";
    public const string PickerCancel = "picker_cancel";
    public const string PickerUnnamed = "picker_unnamed";
    public const string HoverTarget = "hover_target";
    public const string PickerTitle = "picker_title";
    public const string PickerSearch = "picker_search";
    public const string PickerTravel = "picker_travel";
    public const string PickerReturnToHub = "picker_return_to_hub";
    public const string PickerSetHome = "picker_set_home";
    public const string PickerClearHome = "picker_clear_home";
    public const string PickerHomeHub = "picker_home_hub";
    public const string PickerSetHub = "picker_set_hub";
    public const string PickerClearHub = "picker_clear_hub";
    public const string PickerHubName = "picker_hub_name";
    public const string PickerClose = "picker_close";
    public const string PickerUntagged = "picker_untagged";
    public const string PickerDistance = "picker_distance";
    public const string PickerCarryWarning = "picker_carry_warning";
    public const string PickerEmpty = "picker_empty";
    public const string PickerFavouriteLabel = "picker_favorite_label";
    public const string PickerToggleFavourite = "picker_toggle_favorite";
    public const string MenuPortalPinsOn = "menu_portal_pins_on";
    public const string MenuPortalPinsOff = "menu_portal_pins_off";
    public const string MapYouAreHere = "map_you_are_here";
    public const string PickerMapPinsHint = "picker_map_pins_hint";
    public const string FuelNotEnough = "fuel_not_enough";
    public const string CarryBlocked = "carry_blocked";
    public const string CartBlocked = "cart_blocked";
    public const string CartStays = "cart_stays";

    // Sea gate keys.
    public const string SgPickerTitle = "sg_picker_title";
    /// <summary>
    /// These constants repeat entries already in SeaGateWords, so All still lists each of these
    /// keys only once; the constants just give callers a typed name for them.
    /// </summary>
    public const string SgPickerEmpty = "sg_picker_empty";
    public const string SgSailOn = "sg_sail_on";
    public const string SgCrewWait = "sg_crew_wait";
    public const string SgHelmsman = "sg_helmsman";

    /// <summary>
    /// Builds a key from the enum name. For example, a value named NearbyPortals would give
    /// "category_nearby_portals". Whatever is added to the enum is picked up by All automatically.
    /// </summary>
    public static string Category(PickerCategory category) => "category_" + Snake(category.ToString());
    public static string Mode(AccessMode mode) => "mode_" + Snake(mode.ToString());
    /// <summary>
    /// Called directly, this also accepts None and returns "refusal_none", but All never lists that
    /// key.
    /// </summary>
    public static string Refusal(HubRefusal refusal) => "refusal_" + Snake(refusal.ToString());
    // Access and routing answer with parallel refusal enums that share only None, so each
    // gets its own overload.
    public static string Refusal(Routing.RouteRefusal refusal) => "refusal_" + Snake(refusal.ToString());
    /// <summary>
    /// An EditRefusal whose name also exists in HubRefusal yields the very same string as the
    /// HubRefusal overload, so both share one translation entry.
    /// </summary>
    public static string Refusal(EditRefusal refusal) => "refusal_" + Snake(refusal.ToString());
    /// <summary>
    /// Unlike the refusal sets, every ImportNote value, whatever its name, gets a key in All.
    /// </summary>
    public static string Note(Conversion.ImportNote note) => "import_note_" + Snake(note.ToString());

    /// <summary>
    /// Only enum-derived keys pass through here. Among them, "refusal_limit_reached" is the only
    /// one that takes an argument; every other derived key takes none.
    /// </summary>
    private static int ArgumentsOf(string key)
        => key == "refusal_limit_reached" ? 1 : 0;

    /// <summary>
    /// Lowercases the name and puts an underscore before each capital except the first character.
    /// For example, "LimitReached" becomes "limit_reached": 'L' at index 0 gets no underscore, and
    /// 'R' at index 5 gets one. A run of capitals is split letter by letter, so "ABC" gives
    /// "a_b_c". Digits and lowercase letters pass through unchanged.
    /// </summary>
    private static string Snake(string name)
    {
        // The extra eight is only the starting capacity; the builder still grows if more
        // underscores are needed.
        var output = new System.Text.StringBuilder(name.Length + 8);
        for (var index = 0; index < name.Length; index++)
        {
            if (char.IsUpper(name[index]) && index > 0) output.Append('_');
            output.Append(char.ToLowerInvariant(name[index]));
        }
        return output.ToString();
    }

    // Sea gate keys, with their argument counts.
    private static readonly TextKey[] SeaGateWords =
    {
        new("sg_pillar", 0),
        new("sg_pillar_desc", 0),
        new("sg_default_name", 0),
        new("sg_unpaired", 0),
        new("sg_hover_rename", 0),
        new("sg_hover_sailin", 0),
        new("sg_rename", 0),
        new("sg_pair_ok", 0),
        new("sg_pair_far", 2),
        new("sg_pair_close", 2),
        new("sg_pair_height", 2),
        new("sg_pair_nowater", 0),
        new("sg_pair_shallow", 2),
        new("sg_pair_deep", 2),
        new("sg_paired", 0),
        new("sg_fix_hint", 0),
        new("sg_denied_gone", 0),
        new("sg_denied_cargo", 0),
        new("sg_denied_notready", 0),
        new("sg_denied_nohelm", 0),
        new("sg_fallback", 0),
        new("sg_denied_closed", 0),
        new("sg_denied_private", 0),
        new("sg_denied_admin", 0),
        new("sg_notowner", 0),
        new("sg_picker_title", 0),
        new("sg_picker_empty", 0),
        new("sg_sail_on", 0),
        new("sg_crew_wait", 1),
        new("sg_helmsman", 0),
    };

    /// <summary>
    /// The number after each key is how many positional values its translated text receives. For
    /// example, ImportDone takes two and StepAside takes one. Keys with no named constant, such as
    /// the "_help" entries, are written out as literals here.
    /// </summary>
    private static readonly TextKey[] Fixed =
    {
        new(OffNoCrucible, 0),
        new(OffNoThreshold, 0),
        new(PortalEditNoReply, 0),
        new(StepAside, 1),
        new(TeleportEverythingStepAside, 0),
        new(ImportDone, 2),
        new(CheatIgnoreTeleportRestrictions, 0),
        new(HoverWalkIn, 0),
        new(HoverSetTag, 1),
        new(HoverCycleMode, 2),
        new(HoverHub, 1),
        new(PickerTeleport, 0),
        new(PickerCancel, 0),
        new(PickerUnnamed, 0),
        new(HoverTarget, 0),
        new(PickerTitle, 0),
        new(PickerSearch, 0),
        new(PickerTravel, 0),
        new(PickerReturnToHub, 1),
        new(PickerSetHome, 0),
        new(PickerClearHome, 0),
        new(PickerHomeHub, 0),
        new(PickerSetHub, 0),
        new(PickerClearHub, 0),
        new(PickerHubName, 0),
        new(PickerClose, 0),
        new(PickerUntagged, 0),
        new(PickerDistance, 1),
        new(PickerCarryWarning, 0),
        new(PickerEmpty, 0),
        new(PickerFavouriteLabel, 2),
        new(PickerToggleFavourite, 0),
        new(MenuPortalPinsOn, 0),
        new(MenuPortalPinsOff, 0),
        new(MapYouAreHere, 0),
        new(PickerMapPinsHint, 0),
        new(FuelNotEnough, 2),
        new(CarryBlocked, 0),
        new(CartBlocked, 0),
        new(CartStays, 0),
        new("picker_search_help", 0),
        new("picker_destination_help", 0),
        new("picker_category_help", 0),
        new("picker_favorite_help", 0),
        new("picker_home_help", 0),
        new("picker_source_hub_help", 0),
        new("picker_return_help", 0),
        new("picker_close_help", 0),
    };

    // Every key this client reads, in the order a translation file lists them.
    public static IReadOnlyList<TextKey> All { get; } = System.Array.AsReadOnly(Fixed.Concat(SeaGateWords)
        .Concat(System.Enum.GetValues(typeof(PickerCategory)).Cast<PickerCategory>().Select(Category)
            .Concat(System.Enum.GetValues(typeof(AccessMode)).Cast<AccessMode>().Select(Mode))
            .Concat(System.Enum.GetValues(typeof(HubRefusal)).Cast<HubRefusal>().Where(r => r != HubRefusal.None).Select(Refusal))
            .Concat(System.Enum.GetValues(typeof(Routing.RouteRefusal)).Cast<Routing.RouteRefusal>().Where(r => r != Routing.RouteRefusal.None).Select(Refusal))
            .Concat(System.Enum.GetValues(typeof(EditRefusal)).Cast<EditRefusal>()
                .Where(r => r != EditRefusal.None && !System.Enum.IsDefined(typeof(HubRefusal), r.ToString())).Select(Refusal))
            .Concat(System.Enum.GetValues(typeof(Conversion.ImportNote)).Cast<Conversion.ImportNote>().Select(Note))
            .Select(k => new TextKey(k, ArgumentsOf(k))))
        .ToArray());
}
