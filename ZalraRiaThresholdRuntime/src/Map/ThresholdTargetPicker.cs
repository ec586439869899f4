/*
 * Runs a destination picker window while a target-teleport travel session from a tagged source
 * portal is in progress, with all state held in static fields. Open builds the window once,
 * records how far the player stands from the source trigger and fills the list. Tick closes the
 * window when the session, player, mode or distance no longer fits, and keeps the focused row
 * scrolled into view while the list is expanded. Otherwise Tick forces a portal refresh every five
 * seconds and refills when the portal revision, favourites, language or a filter setting has
 * changed since the last Refill. Any close ends the travel session through the window's Closed
 * handler, and Go travels to the chosen portal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Picker;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Portals;
using ZalraRia.Threshold.Runtime.Travel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZalraRia.Threshold.Runtime.Map;

public static class ThresholdTargetPicker {
    private static KitWindow window;
    private static Button dropdown;
    private static Button teleport;
    private static Button cancel;
    /// <summary>
    /// Buttons in the same order as choices; button i sits 34 units below button i - 1.
    /// </summary>
    private static readonly List<Button> options = new();
    /// <summary>
    /// Last selected object seen by KeepChoiceVisible; Expand resets it so the next check scrolls
    /// again.
    /// </summary>
    private static GameObject focusedOption;
    private static RectTransform choicesPanel;
    private static RectTransform content;
    private static IReadOnlyList<PickerRow> choices = System.Array.Empty<PickerRow>();
    /// <summary>
    /// Chosen portal id; null only when the list is empty or the window was closed.
    /// </summary>
    private static PortalId? chosen;
    /// <summary>
    /// This and the five fields after refreshAt hold the inputs used by the last Refill, which Tick
    /// compares against the live values.
    /// </summary>
    private static long revision;
    /// <summary>
    /// Player-to-trigger distance when opened, or NaN when the player or collider is missing;
    /// PortalTriggerRules.Left compares it with the current distance.
    /// </summary>
    private static float openGap;
    /// <summary>
    /// Unscaled time of the next forced portal refresh, so pausing or slowing game time doesn't
    /// delay it.
    /// </summary>
    private static float refreshAt;
    private static bool accessModes;
    private static bool exploredOnly;
    private static string favourites = "";
    private static string language = "";
    private static string prefabFilter = "";

    public static bool IsOpen => window != null && window.IsOpen;
    public static bool Expanded => choicesPanel != null && choicesPanel.gameObject.activeSelf;
    public static RectTransform Panel => window?.Panel;

    public static bool CanOpen() {
        return Plugin.AllowsUi && CrucibleUiPlugin.Active;
    }

    /// <summary>
    /// Returns false without showing anything unless UI is allowed, the mode is TargetTeleport and
    /// the source entry is tagged. Build can fail, so window is checked again.
    /// </summary>
    public static bool Open(TeleportWorld source) {
        if (!CanOpen() || ThresholdModules.Mode != TeleportMode.TargetTeleport ||
            ThresholdTravel.SourceEntry?.IsTagged != true) return false;
        if (window is null) Build();
        if (window is null) return false;
        // Clearing chosen makes Refill select the first, nearest row.
        chosen = null;
        openGap = Gap(source);
        if (InventoryGui.IsVisible() && InventoryGui.instance != null) InventoryGui.instance.Hide();
        refreshAt = Time.unscaledTime + 5f;
        Refill();
        window.Open();
        return true;
    }

    public static void Close() {
        window?.Close();
    }

    /// <summary>
    /// Collider.ClosestPoint returns the point itself when it lies inside, so a player standing in
    /// the trigger gets 0.
    /// </summary>
    private static float Gap(TeleportWorld source) {
        Player player = Player.m_localPlayer;
        TeleportWorldTrigger trigger = source ? source.GetComponentInChildren<TeleportWorldTrigger>() : null;
        Collider collider = trigger ? trigger.GetComponent<Collider>() : null;
        return player == null || collider == null ? float.NaN :
            Vector3.Distance(collider.ClosestPoint(player.GetCenterPoint()), player.GetCenterPoint());
    }

    /// <summary>
    /// Empty when there is no local player or the character has no favourites entry.
    /// </summary>
    private static string FavouriteData() {
        return Player.m_localPlayer != null && Player.m_localPlayer.m_customData
            .TryGetValue(FavouriteSet.CharacterDataKey, out string data) ? data : "";
    }

    public static void Tick() {
        if (!IsOpen) return;
        Player player = Player.m_localPlayer;
        if (!ThresholdTravel.InSession || player == null || player.IsDead() || player.IsTeleporting() ||
            !ThresholdModules.PortalRoutingActive() || ThresholdModules.Mode != TeleportMode.TargetTeleport ||
            ThresholdTravel.SourceEntry?.IsTagged != true ||
            PortalTriggerRules.Left(openGap, Gap(ThresholdTravel.Source))) {
            Close();
            return;
        }
        // While the list is expanded nothing is refreshed, because Refill collapses the list and
        // replaces every button.
        if (Expanded) {
            KeepChoiceVisible();
            return;
        }
        if (Time.unscaledTime >= refreshAt) {
            refreshAt = Time.unscaledTime + 5f;
            // The Revision change this may cause triggers Refill through the comparison below.
            ThresholdPortals.RefreshNow();
        }
        ThresholdConfig config = Plugin.Settings;
        if (config is not null && (revision != ThresholdPortals.Revision ||
            favourites != FavouriteData() || language != CrucibleUiPlugin.Language ||
            accessModes != config.Get(ThresholdSettings.Access.AccessModesEnabled) ||
            exploredOnly != config.Get(ThresholdSettings.General.OnlyExploredPortals) ||
            prefabFilter != config.Get(ThresholdSettings.General.PortalPrefabs))) Refill();
    }

    private static void Build() {
        window = KitWindow.Create("com.cyribex.threshold.target", new Vector2(480f, 340f), null, false, false);
        if (window is null) return;
        // Every close, whether from Cancel, Tick or elsewhere, collapses the list, ends the travel
        // session and forgets the choice.
        window.Closed += delegate {
            Expand(false);
            ThresholdTravel.EndSession();
            chosen = null;
        };
        RectTransform panel = window.Panel;
        TMP_Text title = KitCanvas.Text(panel, "Title", ThresholdText.Text("picker_title"), 21f,
            Color.white, TextAlignmentOptions.Left, false);
        if (KitCanvas.Heading != null) title.font = KitCanvas.Heading;
        Place((RectTransform)title.transform, new Vector2(18f, -14f), new Vector2(430f, 32f));
        dropdown = KitButton.Create(panel, "Destination", "", () => Expand(!Expanded),
            new Vector2(18f, -56f), new Vector2(444f, 34f));
        window.Focusable(dropdown, 0, 1);
        // The mask clips the rows and the ScrollRect moves content vertically inside this
        // 184-unit-high viewport.
        GameObject choiceGo = new("Choices", typeof(RectTransform), typeof(Image),
            typeof(RectMask2D), typeof(ScrollRect));
        choicesPanel = (RectTransform)choiceGo.transform;
        choicesPanel.SetParent(panel, false);
        Place(choicesPanel, new Vector2(18f, -94f), new Vector2(444f, 184f));
        choiceGo.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.28f);
        content = new GameObject("Content", typeof(RectTransform)).transform as RectTransform;
        content.SetParent(choicesPanel, false);
        Place(content, Vector2.zero, new Vector2(444f, 184f));
        ScrollRect scroll = choiceGo.GetComponent<ScrollRect>();
        scroll.viewport = choicesPanel;
        scroll.content = content;
        scroll.horizontal = false;
        scroll.vertical = true;
        teleport = KitButton.Create(panel, "Teleport", ThresholdText.Text("picker_teleport"), Go,
            new Vector2(254f, -292f), new Vector2(98f, 32f));
        cancel = KitButton.Create(panel, "Cancel", ThresholdText.Text("picker_cancel"), Close,
            new Vector2(360f, -292f), new Vector2(102f, 32f));
        window.Focusable(teleport, 0, 20);
        window.Focusable(cancel, 1, 20);
        Expand(false);
    }

    /// <summary>
    /// Collapsed, the rows are unfocusable and Teleport and Cancel take focus slot 2. Expanded, row
    /// i takes slot i + 2 after the dropdown's 1, and the buttons move to Count + 3. With 5 rows,
    /// for example, rows use 2 to 6 and the buttons use 8.
    /// </summary>
    private static void Expand(bool open) {
        if (choicesPanel == null) return;
        choicesPanel.gameObject.SetActive(open);
        if (window is null) return;
        focusedOption = null;
        for (int i = 0; i < options.Count; i++) if (open) window.Focusable(options[i], 0, i + 2); else window.Unfocusable(options[i]);
        if (teleport != null) {
            window.Unfocusable(teleport);
            window.Focusable(teleport, 0, open ? options.Count + 3 : 2);
        }
        if (cancel != null) {
            window.Unfocusable(cancel);
            window.Focusable(cancel, 1, open ? options.Count + 3 : 2);
        }
    }

    /// <summary>
    /// Acts only when the selection changed, and scrolls just enough to show the whole selected
    /// row. With 7 rows and a view at 0, row 6 spans 204 to 238, which exceeds 184, so top becomes
    /// 54. Content height is 238, so the clamp limit is also 54.
    /// </summary>
    private static void KeepChoiceVisible() {
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (selected == focusedOption) return;
        focusedOption = selected;
        int index = options.FindIndex(button => button != null && button.gameObject == selected);
        if (index < 0 || content == null || choicesPanel == null) return;
        float top = content.anchoredPosition.y;
        float row = index * 34f;
        float bottom = row + 34f;
        if (row < top) top = row;
        else if (bottom > top + choicesPanel.rect.height) top = bottom - choicesPanel.rect.height;
        Vector2 position = content.anchoredPosition;
        // The upper limit is how far content overhangs the viewport, so a list that fits never
        // scrolls.
        position.y = Mathf.Clamp(top, 0f, Mathf.Max(0f, content.sizeDelta.y - choicesPanel.rect.height));
        content.anchoredPosition = position;
    }

    private static void Refill() {
        Player player = Player.m_localPlayer;
        ThresholdConfig config = Plugin.Settings;
        if (player == null || config == null || content == null) return;
        favourites = FavouriteData();
        language = CrucibleUiPlugin.Language;
        accessModes = config.Get(ThresholdSettings.Access.AccessModesEnabled);
        exploredOnly = config.Get(ThresholdSettings.General.OnlyExploredPortals);
        prefabFilter = config.Get(ThresholdSettings.General.PortalPrefabs);
        Vector3 at = player.transform.position;
        // Rows are sorted by distance from the player's position. The explored filter applies only
        // when that setting is on, and admin-or-host status comes from ZNet when it exists.
        choices = PortalModeRules.NamedChoices(new PickerQuery(ThresholdPortals.Current,
            ThresholdTravel.SourceEntry, new MapPoint(at.x, at.y, at.z), new AccessViewer(player.GetPlayerID(),
            ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost()),
            config.Get(ThresholdSettings.Access.AccessModesEnabled), "",
            SortOrder.Distance, FavouriteSet.Parse(favourites), false,
            config.Get(ThresholdSettings.General.OnlyExploredPortals) ? ThresholdMapPane.Explored : null,
            PrefabFilter.Parse(config.Get(ThresholdSettings.General.PortalPrefabs)), false));
        revision = ThresholdPortals.Revision;
        // Old buttons are hidden, made unfocusable and detached at once, because Object.Destroy
        // takes effect only at the end of the frame and they would otherwise still sit under
        // content.
        foreach (Button button in options)
            if (button != null) {
                window?.Unfocusable(button);
                button.gameObject.SetActive(false);
                button.name = "RetiredChoice";
                button.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(button.gameObject);
            }
        options.Clear();
        // Keeps the previous choice while it is still listed; otherwise picks the first row, or
        // null for an empty list.
        if (!chosen.HasValue || !choices.Any(row => row.Portal.Id.Equals(chosen.Value)))
            chosen = choices.Count > 0 ? choices[0].Portal.Id : null;
        for (int i = 0; i < choices.Count; i++) {
            PickerRow row = choices[i];
            // row is declared inside the loop, so each click handler captures its own row.
            Button button = KitButton.Create(content, "Choice_" + i, Label(row), () => {
                chosen = row.Portal.Id;
                Caption();
                Expand(false);
            }, new Vector2(0f, -i * 34), new Vector2(444f, 32f));
            options.Add(button);
        }
        // Never shorter than the 184-unit viewport; 10 rows give 340.
        content.sizeDelta = new Vector2(444f, Math.Max(184, choices.Count * 34));
        Caption();
        Expand(false);
        // Texts are set again on each Refill so a language change reaches the title and buttons.
        TMP_Text title = window?.Panel.Find("Title")?.GetComponent<TMP_Text>();
        if (title != null) title.text = ThresholdText.Text("picker_title");
        if (teleport != null) SetText(teleport, ThresholdText.Text("picker_teleport"));
        if (cancel != null) SetText(cancel, ThresholdText.Text("picker_cancel"));
    }

    /// <summary>
    /// Strips whitespace and rich-text tags from the tag and rounds the distance to even, so 12.5
    /// shows as 12, formatted with invariant digits.
    /// </summary>
    private static string Label(PickerRow row) {
        return row.Portal.Tag.Trim().RemoveRichTextTags() + "  " + ThresholdText.Format("picker_distance",
            Math.Round(row.Distance).ToString("0", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Teleport is enabled only while the chosen id matches a listed row, and the dropdown only
    /// when there is at least one row.
    /// </summary>
    private static void Caption() {
        PickerRow row = chosen.HasValue ? choices.FirstOrDefault(value => value.Portal.Id.Equals(chosen.Value)) : null;
        if (dropdown != null) {
            SetText(dropdown, row == null ? ThresholdText.Text("picker_empty") : Label(row) + "  v");
            dropdown.interactable = choices.Count > 0;
        }
        if (teleport != null) teleport.interactable = row != null;
    }

    /// <summary>
    /// The id is looked up again in ThresholdPortals.Current so travel uses the live entry; nothing
    /// happens if that portal is gone or no longer tagged.
    /// </summary>
    public static void Go() {
        if (!IsOpen || !chosen.HasValue || ThresholdModules.Mode != TeleportMode.TargetTeleport) return;
        PickerRow row = choices.FirstOrDefault(value => value.Portal.Id.Equals(chosen.Value));
        if (row is null) return;
        PortalEntry target = ThresholdPortals.Current.FirstOrDefault(portal => portal.Id.Equals(row.Portal.Id));
        if (target is { IsTagged: true }) ThresholdTravel.TravelTo(target);
    }

    /// <summary>
    /// Searches inactive children too, so a hidden label is still updated.
    /// </summary>
    private static void SetText(Button button, string text) {
        TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
        if (label != null) label.text = text;
    }

    /// <summary>
    /// Anchors and pivot at the parent's top-left, so positive x goes right and negative y goes
    /// down.
    /// </summary>
    private static void Place(RectTransform rect, Vector2 at, Vector2 size) {
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = at;
        rect.sizeDelta = size;
    }

    /// <summary>
    /// Dropping the window reference makes the next Open call Build again.
    /// </summary>
    public static void Shutdown() {
        if (window is not null) { window.Destroy(); window = null; }
        options.Clear();
        choices = System.Array.Empty<PickerRow>();
        cancel = teleport = dropdown = null;
        content = null;
        choicesPanel = null;
        chosen = null;
    }
}
