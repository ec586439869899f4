/*
 * Runs the portal-destination picker as a strip docked inside the game's large map while a travel
 * session is open. The travel layer opens it through `OpenMode`. `Open` builds the panel on first
 * use and switches the map to large. `RebuildOrThrow` and `DrawRows` turn the current portal set
 * into one button per line. `Tick` closes the panel when the session, mode, map or portal trigger
 * no longer fits, and rebuilds when the portal revision changes. All state lives in static fields,
 * so only one picker exists at a time, and `Teardown` resets every field. Failures are counted per
 * session, and `CanOpen` and `Open` refuse once `failures.Disabled` reports true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Localization;
using ZalraRia.Threshold.Map;
using ZalraRia.Threshold.Picker;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Portals;
using ZalraRia.Threshold.Runtime.Travel;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZalraRia.Threshold.Runtime.Map;

/// <summary>Vertical picker inside the native map.</summary>
public static class ThresholdPickerWindow
{
    // The map destinations strip, at native-map scale.
    private static readonly Vector2 Size = new(300f, 580f);
    private const float RowHeight = 34f;
    private const float ListWidth = 300f;

    /// <summary>The map destination strip.</summary>
    private sealed class NativeMapHost
    {
        public RectTransform Panel { get; }
        public bool IsOpen { get; private set; }
        public event Action Closed;

        /// <summary>
        /// Builds the strip anchored at the left-middle of the map, 12 units in from the edge, and
        /// leaves it inactive until `Open` is called.
        /// </summary>
        public NativeMapHost(RectTransform parent)
        {
            var panel = new GameObject("Threshold.Destinations", typeof(RectTransform), typeof(Image));
            Panel = (RectTransform)panel.transform;
            Panel.SetParent(parent, false);
            Panel.anchorMin = Panel.anchorMax = new Vector2(0f, 0.5f);
            Panel.pivot = new Vector2(0f, 0.5f);
            Panel.anchoredPosition = new Vector2(12f, 0f);
            Panel.sizeDelta = Size;
            panel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.72f);
            panel.SetActive(false);
        }

        /// <summary>
        /// Forces the large map, because `Tick` closes the picker as soon as the map leaves large
        /// mode.
        /// </summary>
        public void Open()
        {
            Minimap.instance.SetMapMode(Minimap.MapMode.Large);
            Panel.gameObject.SetActive(true);
            IsOpen = true;
        }

        public void Close()
        {
            // `IsOpen` makes `Close` idempotent, so `Closed` (which ends the travel session) fires
            // once per open, even when `Tick`, the close button and `Destroy` all call it.
            if (!IsOpen) return;
            IsOpen = false;
            // A panel destroyed by the game's own map rebuild still counts as closed and still
            // ends the session.
            if (Panel != null) Panel.gameObject.SetActive(false);
            // The map is only dropped to small if it is still large, so a mode the player picked
            // meanwhile is left alone.
            if (Minimap.instance != null && Minimap.instance.m_mode == Minimap.MapMode.Large)
                Minimap.instance.SetMapMode(Minimap.MapMode.Small);
            Closed?.Invoke();
        }

        public void Destroy()
        {
            // Closing first makes a destroyed window still raise `Closed` and end the session.
            Close();
            if (Panel != null) UnityEngine.Object.Destroy(Panel.gameObject);
        }
    }

    /// <summary>
    /// Shared picker state; `Build` fills the UI fields and `Teardown` clears them.
    /// </summary>
    private static NativeMapHost window;
    private static KitTextField search;
    private static RectTransform content;
    private static RectTransform viewport;
    private static GameObject lastSelected;
    private static TMPro.TMP_Text emptyText;
    private static readonly List<Button> rows = new();
    private static Button closeButton;
    private static Button favourite;
    private static Button home;
    private static Button sourceHub;
    private static Button returnHub;
    /// <summary>
    /// Cached pad navigation list, plus the stamp it was built from (`padStamp`) and the stamp read
    /// this frame (`padSeen`); `padGeneration` forces a mismatch after rows are redrawn.
    /// </summary>
    private static readonly List<Button> padControls = new();
    private static readonly List<int> padStamp = new();
    private static readonly List<int> padSeen = new();
    private static int padGeneration;
    private static bool padReady;
    private static PickerView view;
    /// <summary>
    /// Line index in `view.Lines`, or -1 when no destination is chosen.
    /// </summary>
    private static int selected = -1;
    /// <summary>
    /// Revision and stone-highlight flag the rows were built from; `Tick` compares them to decide
    /// on a rebuild, and `long.MinValue` forces one.
    /// </summary>
    private static long builtRevision = long.MinValue;
    private static bool builtStone;
    /// <summary>
    /// Trigger distance measured at open, used by `Tick` to detect the player walking out of the
    /// portal.
    /// </summary>
    private static float openGap;
    private static readonly PickerFailures failures = new();
    private static long failureSession = long.MinValue;
    private static ThresholdMapPane pane;

    public static bool IsOpen => window != null && window.IsOpen;
    public static RectTransform Panel => window?.Panel;
    public static PortalEntry HerePortal => HerePin?.Portal;
    /// <summary>
    /// Null when there is no view or the plan has no "here" pin (`HereIndex` below zero).
    /// </summary>
    public static MapPinSpec HerePin => view?.Plan.HereIndex >= 0 ? view.Plan.Pins[view.Plan.HereIndex] : null;
    /// <summary>
    /// The plan's pins begin with its destination pins, and this copies the first
    /// `DestinationCount` of them.
    /// </summary>
    public static IReadOnlyList<MapPinSpec> SessionPins =>
        view == null ? Array.Empty<MapPinSpec>() : view.Plan.Pins.Take(view.Plan.DestinationCount).ToArray();

    /// <summary>Install the travel host.</summary>
    public static void Install()
    {
        // Hooks this window into the travel layer; `Shutdown` removes these registrations again.
        ThresholdTravel.Host = OpenMode;
        ThresholdTravel.CanHost = CanOpenMode;
        ThresholdTravel.CloseHost = () => { Close(); ThresholdTargetPicker.Close(); };
        // Hub-name answers from portal edits rebuild the rows so the new hub state shows.
        ThresholdPortalEdits.Answered = Rebuild;
    }

    /// <summary>Patch normal map handlers while the picker owns the cursor.</summary>
    public static void Patch(Harmony harmony)
    {
        // Each handler is matched by name alone, so with overloads only the first method returned
        // is patched, and a name not found is skipped.
        foreach (var name in PickerMapClicks.PatchedHandlers)
        {
            var method = typeof(Minimap).GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name);
            if (method == null) continue;
            harmony.Patch(method, prefix: new HarmonyMethod(typeof(ThresholdPickerWindow), nameof(BeforeMapClick)));
        }
    }

    /// <summary>
    /// A Harmony prefix that returns false skips the original handler, so `NativeRuns` decides
    /// whether the game's own map click runs while the picker is open.
    /// </summary>
    private static bool BeforeMapClick(System.Reflection.MethodBase __originalMethod)
        => PickerMapClicks.NativeRuns(__originalMethod.Name, IsOpen);

    /// <summary>Follow map mode and stale portal spans.</summary>
    public static void Tick()
    {
        // Map click tracking runs every frame, even with the picker closed.
        ThresholdMapClicks.Tick();
        if (window == null || !window.IsOpen) return;
        // Any loss of session, player, routing or map mode closes the window, and that close also
        // ends the session.
        if (!ThresholdTravel.InSession || Player.m_localPlayer == null ||
            !ThresholdModules.PortalRoutingActive() || ThresholdModules.Mode != TeleportMode.Map)
        { window.Close(); return; }
        // Compares the gap measured at open with the current gap, to notice the player leaving the
        // portal trigger.
        if (PortalTriggerRules.Left(openGap, TriggerGap(ThresholdTravel.Source)))
        { window.Close(); return; }
        // A player who shrinks the map closes the picker.
        if (Minimap.instance == null || Minimap.instance.m_mode != Minimap.MapMode.Large) { Close(); return; }
        // Rebuilds when the portal set changed or the stone-highlight setting was toggled since
        // the last build.
        if (ThresholdPortals.Revision != builtRevision ||
            builtStone != (Plugin.Settings?.Get(ThresholdSettings.Picker.HighlightStonePortals) ?? false)) Rebuild();
        try { Pad(); }
        catch (Exception e)
        {
            // A pad-step bug must not turn every frame into an exception.
            Plugin.Log?.Warning($"Threshold: picker pad step failed: {e.GetType().Name}: {e.Message}");
        }
        KeepSelectedRowVisible();
        pane?.Tick();
    }

    private static void Pad()
    {
        // Pad input is ignored while the keyboard is in use, text is being typed, or another game
        // window is open.
        if (!MeadworksInput.GamepadActive || MeadworksInput.Typing || window == null) return;
        if (GameWindow.AnyOpen) return;
        if (Pressed(PadButton.B)) { Close(); return; }
        if (Pressed(PadButton.X) && search != null) { search.Focus(); return; }
        if (view == null) return;
        // Down moves +1 and up moves -1; when both are pressed, down wins.
        int step = Pressed(PadButton.DpadDown) ? 1 : Pressed(PadButton.DpadUp) ? -1 : 0;
        var live = PadControls();
        var focused = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        int index = live.FindIndex(r => r.gameObject == focused);
        if (step != 0 && live.Count > 0)
        {
            // With nothing focused, down lands on the first control and up on the last; otherwise
            // the index wraps, e.g. 5 controls, index 0, step -1: ((0-1)%5+5)%5 = 4.
            index = index < 0 ? (step > 0 ? 0 : live.Count - 1) : ((index + step) % live.Count + live.Count) % live.Count;
            var target = live[index];
            // Only destination rows change the selection; action buttons just take focus.
            int destinationRow = rows.IndexOf(target);
            if (destinationRow >= 0) Select(destinationRow);
            EventSystem.current?.SetSelectedGameObject(target.gameObject);
        }
        // A clicks the control found above, or the newly moved-to one, and Y travels to the
        // selected row.
        if (Pressed(PadButton.A) && index >= 0) live[index].onClick.Invoke(); // the mouse's own click path
        if (Pressed(PadButton.Y)) TravelSelected();
    }

    /// <summary>Match the picker pad list to controls that can be reached now.</summary>
    private static List<Button> PadControls()
    {
        // The list is rebuilt only when the stamp differs, so scanning buttons every frame does
        // not allocate a new list.
        CollectPadStamp(padSeen);
        if (padReady && PickerPadList.Unchanged(padStamp, padSeen)) return padControls;
        padStamp.Clear();
        foreach (var value in padSeen) padStamp.Add(value);
        padControls.Clear();
        for (int index = 0; index < rows.Count; index++)
        {
            var row = rows[index];
            // Header rows are not interactable, so they never join the pad list.
            if (row != null && row.interactable) padControls.Add(row);
        }
        // Action buttons follow the rows in a fixed order, and only active, interactable ones are
        // added.
        AddPad(favourite);
        AddPad(home);
        AddPad(sourceHub);
        AddPad(returnHub);
        AddPad(closeButton);
        padReady = true;
        return padControls;
    }

    private static void AddPad(Button button)
    {
        if (button != null && button.interactable && button.gameObject.activeSelf) padControls.Add(button);
    }

    /// <summary>Append the exact rows and action states the pad can see.</summary>
    private static void CollectPadStamp(List<int> into)
    {
        // Layout: generation, then one state per row, then the five action buttons in the same
        // order that `PadControls` adds them.
        into.Clear();
        into.Add(padGeneration);
        for (int index = 0; index < rows.Count; index++)
        {
            var row = rows[index];
            into.Add(row == null ? PickerPadList.Missing : row.interactable ? PickerPadList.Ready : PickerPadList.Blocked);
        }
        into.Add(ActionStamp(favourite));
        into.Add(ActionStamp(home));
        into.Add(ActionStamp(sourceHub));
        into.Add(ActionStamp(returnHub));
        into.Add(ActionStamp(closeButton));
    }

    private static int ActionStamp(Button button)
    {
        if (button == null || !button.gameObject.activeSelf) return PickerPadList.Missing;
        return button.interactable ? PickerPadList.Ready : PickerPadList.Blocked;
    }

    /// <summary>Mark the last membership check stale.</summary>
    private static void InvalidatePadList() => padGeneration++;

    private static bool Pressed(PadButton button)
    {
        // Consuming the press keeps other handlers from acting on it in the same frame.
        if (!MeadworksInput.PadDown(button)) return false;
        MeadworksInput.PadConsume(button);
        return true;
    }

    /// <summary>Scroll only when the pad selection leaves the visible rows.</summary>
    private static void KeepSelectedRowVisible()
    {
        var selectedObject = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        // Runs only when focus changes, so mouse scrolling is not undone every frame.
        if (selectedObject == lastSelected) return;
        lastSelected = selectedObject;
        if (selectedObject == null || content == null || viewport == null ||
            !selectedObject.transform.IsChildOf(content)) return;
        int destinationRow = rows.FindIndex(r => r != null && r.gameObject == selectedObject);
        if (destinationRow < 0) return;
        // Rows sit at y = -index * RowHeight, so top is index * 34. With a 340 viewport at offset
        // 0, row 10 (top 340) gives 340+34 > 340, so the offset becomes 34.
        float top = -((RectTransform)selectedObject.transform).anchoredPosition.y;
        float visibleHeight = viewport.rect.height;
        var offset = content.anchoredPosition.y;
        if (top < offset) offset = top;
        else if (top + RowHeight > offset + visibleHeight) offset = top + RowHeight - visibleHeight;
        // Clamped at zero so the list never scrolls above its first row.
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, Math.Max(0f, offset));
    }

    // Target Teleport opens the dropdown picker; every other mode opens this map panel.
    private static bool OpenMode(TeleportWorld source)
        => ThresholdModules.Mode == TeleportMode.TargetTeleport
            ? ThresholdTargetPicker.Open(source) : Open(source);

    private static bool CanOpenMode()
        => ThresholdModules.Mode == TeleportMode.TargetTeleport
            ? ThresholdTargetPicker.CanOpen() : CanOpen();

    /// <summary>Whether this panel can take the map for the portal being used.</summary>
    private static bool CanOpen()
    {
        // The failure counter resets whenever the session generation changes, so a new session
        // gets a fresh chance.
        long session = ZalraRia.Cyribex.Crucible.Plugin.Session.Generation;
        if (session != failureSession) { failureSession = session; failures.Reset(); }
        return Plugin.AllowsUi && CrucibleUiPlugin.Active && Minimap.instance != null &&
            Minimap.instance.m_mapImageLarge != null && !failures.Disabled;
    }

    private static bool Open(TeleportWorld source)
    {
        long session = ZalraRia.Cyribex.Crucible.Plugin.Session.Generation;
        if (session != failureSession) { failureSession = session; failures.Reset(); }
        if (!Plugin.AllowsUi || !CrucibleUiPlugin.Active || failures.Disabled) return false;
        try
        {
            // The game can destroy the panel in its own map rebuild, which leaves a host whose
            // Panel compares null; that host is dropped and built again.
            if (window != null && window.Panel == null) Teardown();
            if (window == null) Build();
            // `Build` leaves the window null when the large map has no parent rect.
            if (window == null) return false;
            // With Use Game Map off, the plain map pane stands beside the list in place of the game's map.
            pane?.Dispose();
            // A pane is made only when Use Game Map is explicitly false. A missing settings object
            // compares unequal to false and so keeps the game map. The pane sits 12 units right of
            // the list, 580 square.
            pane = Plugin.Settings?.Get(ThresholdSettings.Map.UseGameMap) != false ? null
                : ThresholdMapPane.Create(window.Panel, new Vector2(Size.x + 12f, 0f), new Vector2(Size.y, Size.y));
            if (pane != null) { pane.OnPick = d => ThresholdTravel.TravelTo(d); pane.OnHomeChanged = _ => Rebuild(); }
            // Cleared before the rebuild, so the rebuild keeps no row from the previous open.
            selected = -1; // fresh open, nothing chosen until a row is picked
            lastSelected = null;
            if (search != null) search.Text = "";
            openGap = TriggerGap(source);
            // The window must be open before `RebuildOrThrow`, which returns early otherwise.
            window.Open();
            Minimap.instance.ShowPointOnMap(source.transform.position);
            RebuildOrThrow();
            // Marks a successful open only after every step above completed without throwing.
            failures.Opened();
            return true;
        }
        catch (Exception e) { Fail(e); return false; }
    }

    /// <summary>Log a picker failure, drop the panel and end the travel session.</summary>
    private static void Fail(Exception e)
    {
        // `Failed` reports whether this failure turns the picker off for the session, which picks
        // the log message.
        bool whileOpen = failures.Failed();
        Plugin.Log?.Error("Threshold: the picker window failed" + (whileOpen
            ? " again; it stays off for this session and portals stay the game's: "
            : "; it is rebuilt on the next open: ") + e);
        try { Teardown(); } // drop the half-built panel; the next open builds fresh
        catch (Exception ex) { Plugin.Log?.Error($"Threshold: picker teardown: {ex.GetType().Name}"); window = null; }
        ThresholdTravel.EndSession();
    }

    private static void Close() => window?.Close();

    /// <summary>Distance from the player inside the held native trigger.</summary>
    private static float TriggerGap(TeleportWorld portal)
    {
        var player = Player.m_localPlayer;
        // NaN means no measurement (no player or no enabled trigger collider), and infinity means
        // no portal; `PortalTriggerRules.Left` interprets both.
        if (player == null) return float.NaN;
        if (portal == null) return float.PositiveInfinity;
        var trigger = portal.GetComponentInChildren<TeleportWorldTrigger>();
        var collider = trigger != null ? trigger.GetComponent<Collider>() : null;
        if (collider == null || !collider.enabled) return float.NaN;
        var centre = player.GetCenterPoint();
        // Unity's `ClosestPoint` returns the point itself when it is inside the collider, so the
        // gap is 0 while standing in the trigger.
        return Vector3.Distance(collider.ClosestPoint(centre), centre);
    }

    private static void Build()
    {
        var minimap = Minimap.instance;
        // The picker is parented beside the large map image, so it shows and hides with the map.
        var nativeMap = minimap != null ? minimap.m_mapImageLarge.rectTransform.parent as RectTransform : null;
        if (nativeMap == null) return;
        window = new NativeMapHost(nativeMap);
        // Any close, by button, pad or `Tick`, ends the travel session and clears the selection.
        window.Closed += () => { ThresholdTravel.EndSession(); selected = -1; };
        var panel = window.Panel;

        var title = KitCanvas.Text(panel, "Title", ThresholdText.Text("picker_title"), 21f,
            Color.white, TMPro.TextAlignmentOptions.Left);
        if (KitCanvas.Heading != null) title.font = KitCanvas.Heading; // the game's carved face
        Place(title.transform as RectTransform, new Vector2(18f, -14f), new Vector2(230f, 32f));
        var close = KitIconButton.Create(panel, "Close", KitGlyph.CloseX, new Vector2(Size.x - 44f, -12f),
            32f, _ => Close());
        KitTooltip.Set(close.Button.gameObject, "Threshold", ThresholdText.Text("picker_close_help"));
        closeButton = close.Button;

        search = KitTextField.Create(panel, "Search", KitFieldMode.Single, new Vector2(10f, -54f),
            new Vector2(280f, 32f), ThresholdText.Text("picker_search"));
        KitTooltip.Set(search.Rect.gameObject, ThresholdText.Text("picker_search"), ThresholdText.Text("picker_search_help"));
        // Typing drops the current choice before filtering, so a hidden row is never left
        // selected.
        search.Changed += _ => { selected = -1; Rebuild(); };

        var viewportObj = new GameObject("Destinations", typeof(RectTransform), typeof(Image), typeof(RectMask2D), typeof(ScrollRect));
        viewport = (RectTransform)viewportObj.transform;
        viewport.SetParent(panel, false);
        Place(viewport, new Vector2(10f, -94f), new Vector2(280f, 340f));
        viewportObj.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.12f);
        content = new GameObject("Content", typeof(RectTransform)).transform as RectTransform;
        content.SetParent(viewport, false);
        // The initial content size is replaced by `DrawRows` once lines exist.
        Place(content, Vector2.zero, new Vector2(ListWidth, 380f));
        var scroll = viewportObj.GetComponent<ScrollRect>();
        scroll.viewport = viewport;
        scroll.content = content;
        scroll.horizontal = false;
        emptyText = KitCanvas.Text(viewport, "Empty", ThresholdText.Text("picker_empty"), 15f,
            Color.white, TMPro.TextAlignmentOptions.Center, true);
        Place(emptyText.transform as RectTransform, new Vector2(10f, -150f), new Vector2(280f, 60f));

        favourite = KitButton.Create(panel, "Favourite", ThresholdText.Text("picker_toggle_favorite"),
            ToggleFavourite, new Vector2(10f, -442f), new Vector2(135f, 28f));
        home = KitButton.Create(panel, "Home", ThresholdText.Text("picker_set_home"),
            ToggleHome, new Vector2(155f, -442f), new Vector2(135f, 28f));
        // The hub buttons start with no caption; `Select` sets their text and visibility.
        sourceHub = KitButton.Create(panel, "SourceHub", "", SourceHub, new Vector2(10f, -476f), new Vector2(280f, 28f));
        returnHub = KitButton.Create(panel, "ReturnToHub", "", () => ThresholdTravel.ReturnToHub(),
            new Vector2(10f, -510f), new Vector2(280f, 28f));
        KitTooltip.Set(favourite.gameObject, "Threshold", ThresholdText.Text("picker_favorite_help"));
        KitTooltip.Set(home.gameObject, "Threshold", ThresholdText.Text("picker_home_help"));
        KitTooltip.Set(sourceHub.gameObject, "Threshold", ThresholdText.Text("picker_source_hub_help"));
        KitTooltip.Set(returnHub.gameObject, "Threshold", ThresholdText.Text("picker_return_help"));

        var hint = KitCanvas.Text(panel, "MapPinsHint", ThresholdText.Text("picker_map_pins_hint"), 13f,
            Color.white, TMPro.TextAlignmentOptions.Center, true);
        // The hint must not catch clicks meant for the controls around it.
        hint.raycastTarget = false;
        Place(hint.transform as RectTransform, new Vector2(10f, -542f), new Vector2(280f, RowHeight));
    }

    private static void Rebuild()
    {
        // Exceptions from click and input callbacks become a recorded failure instead of escaping
        // into UI event code.
        try { RebuildOrThrow(); } // Rebuild runs from button clicks and input events
        catch (Exception e) { Fail(e); }
    }

    /// <summary>Rebuild destination rows from the latest portal revision.</summary>
    private static void RebuildOrThrow()
    {
        // Needs an open window and player settings; otherwise the view is left as it was.
        if (window == null || !window.IsOpen || content == null) return;
        var settings = Plugin.Settings;
        var player = Player.m_localPlayer;
        if (settings == null || player == null) return;
        builtRevision = ThresholdPortals.Revision;
        builtStone = settings.Get(ThresholdSettings.Picker.HighlightStonePortals);
        // Saves the selected destination so it can be found again by id in the new view.
        var open = view == null ? null : view.Destination(selected);
        var source = ThresholdTravel.SourceEntry;
        var position = player.transform.position;
        var viewer = new AccessViewer(player.GetPlayerID(), ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost());
        // The query carries every filter: search text, sort, favourites, untagged listing, the
        // explored-only filter (`ThresholdMapPane.Explored`, or null to skip it), prefab filter
        // and stone highlighting.
        view = PickerView.Build(PickerList.Build(new PickerQuery(ThresholdPortals.Current, source,
            new MapPoint(position.x, position.y, position.z), viewer,
            settings.Get(ThresholdSettings.Access.AccessModesEnabled), search?.Text ?? "",
            settings.Get(ThresholdSettings.Picker.Sort), Favourites(player),
            settings.Get(ThresholdSettings.General.ListUntaggedPortals),
            settings.Get(ThresholdSettings.General.OnlyExploredPortals) ? ThresholdMapPane.Explored : null,
            PrefabFilter.Parse(settings.Get(ThresholdSettings.General.PortalPrefabs)), builtStone)),
            source, ThresholdTravel.ReturnHub(), ThresholdHomeHub.Load(),
            settings.Get(ThresholdSettings.Access.AccessModesEnabled), builtStone);
        pane?.Show(view.Plan);
        // Moves the selection to the same portal's new line, even when sorting or filtering moved
        // it.
        selected = open != null ? view.LineOfPin(view.Plan.IndexOf(open.Id)) : -1; // -1 when it was filtered away
        DrawRows();
        Select(selected);
    }

    private static void DrawRows()
    {
        // `Destroy` only takes effect at the end of the frame, so old rows are renamed and
        // unparented now, which keeps `GetComponentInChildren` and `IsChildOf` checks from finding
        // them.
        foreach (var row in rows) // dead and unparented at once: GetComponentInChildren must not find them
            if (row != null) { var go = row.gameObject; go.name = "Line_dead"; go.transform.SetParent(null, false); UnityEngine.Object.Destroy(go); }
        rows.Clear();
        // Row objects changed, so the cached pad list must be checked again.
        InvalidatePadList();
        if (view == null || content == null) return;
        if (emptyText != null) emptyText.gameObject.SetActive(view.IsEmpty);
        var untagged = ThresholdText.Text("picker_untagged");
        var homeName = ThresholdText.Text("picker_home_hub");
        for (int index = 0; index < view.Lines.Count; index++)
        {
            var drawn = view.Lines[index];
            // A per-iteration copy, so each click closure selects its own line and not the final
            // loop value.
            int line = index;
            string labelText;
            if (drawn.Kind == PickerLineKind.Header)
                labelText = ThresholdText.Text(ThresholdTextKeys.Category(drawn.Category));
            else
            {
                var row = drawn.Row;
                // An empty label falls back to the untagged text; favourites gain a category
                // prefix, and the home row a home-hub suffix.
                var name = row.Label.Length > 0 ? row.Label : untagged;
                if (row.IsFavourite) name = ThresholdText.Format("picker_favorite_label",
                    ThresholdText.Text(ThresholdTextKeys.Category(row.Category)), name);
                if (drawn.IsHome) name = $"{name} ({homeName})";
                // Distance is rounded to a whole number and printed with invariant culture, e.g.
                // 1234.6 becomes "1235".
                labelText = name + "  " + ThresholdText.Format("picker_distance",
                    Math.Round(row.Distance).ToString("0", CultureInfo.InvariantCulture));
            }
            var button = KitButton.Create(content, "Line_" + index, labelText, () =>
            {
                Select(line);
                TravelSelected();
            }, new Vector2(0f, -index * RowHeight), new Vector2(280f, 32f));
            if (button == null) continue;
            SetCaption(button, labelText);
            KitTooltip.Set(button.gameObject, labelText, ThresholdText.Text(drawn.Kind == PickerLineKind.Header
                ? "picker_category_help" : "picker_destination_help"));
            if (drawn.Kind == PickerLineKind.Header)
            {
                button.interactable = false; // group heading, not a destination
                var tinted = MapPinColours.Header(drawn.Category);
                var tintedLabel = button.GetComponentInChildren<TMPro.TMP_Text>();
                if (tinted != null && tintedLabel != null)
                    tintedLabel.color = new Color(tinted.Value.R, tinted.Value.G, tinted.Value.B, tinted.Value.A);
            }
            else
            {
                // Destination rows carry their line index for the context handler, which reaches
                // `Context` and toggles the favourite.
                button.gameObject.AddComponent<ThresholdDestinationContext>().Line = index;
                var label = button.GetComponentInChildren<TMPro.TMP_Text>();
                var colour = MapPinColours.Tint(view.Plan.Pins[drawn.Pin]);
                if (label != null) label.color = new Color(colour.R, colour.G, colour.B, colour.A);
            }
            rows.Add(button);
        }
        // Height is never less than the 340 viewport; 15 lines give 15 * 34 = 510.
        content.sizeDelta = new Vector2(ListWidth, Math.Max(340f, view.Lines.Count * RowHeight));
    }

    /// <summary>Set buttons and arrows to the selected destination.</summary>
    private static void Select(int line, bool centre = false)
    {
        if (view == null) return;
        var destination = view.Destination(line);
        // Headers and -1 have no destination, so both leave nothing selected.
        selected = destination != null ? line : -1;
        pane?.SelectPortal(destination?.Id ?? default, centre); // no destination: no pin marked
        if (favourite != null) favourite.interactable = destination != null;
        // Home and hub buttons are hidden, not disabled, when they have no text key, which also
        // removes them from the pad list through `activeSelf`.
        var homeKey = view.HomeActionKey(selected);
        if (home != null)
        {
            home.gameObject.SetActive(homeKey != null);
            if (homeKey != null) SetCaption(home, ThresholdText.Text(homeKey));
        }
        var hubKey = PickerView.TextKey(view.SourceHub);
        if (sourceHub != null)
        {
            sourceHub.gameObject.SetActive(hubKey != null);
            if (hubKey != null) SetCaption(sourceHub, ThresholdText.Text(hubKey));
        }
        if (returnHub != null)
        {
            returnHub.gameObject.SetActive(view.ReturnHub != null);
            if (view.ReturnHub != null) SetCaption(returnHub, ThresholdText.Format("picker_return_to_hub", view.ReturnHub.HubName));
        }
    }

    private static void TravelSelected()
    {
        var target = view?.Destination(selected);
        if (target != null) ThresholdTravel.TravelTo(target);
    }

    /// <summary>Save or clear the selected row as home.</summary>
    private static void ToggleHome()
    {
        var target = view?.Destination(selected);
        // Only works when the view offers a home action for this line.
        if (target == null || view.HomeActionKey(selected) == null) return;
        // With the map pane shown, its home toggle saves or clears, and its OnHomeChanged rebuilds.
        if (pane != null) { pane.ToggleHomeAt(view.Lines[selected].Pin); return; }
        if (view.Lines[selected].IsHome) ThresholdHomeHub.Clear();
        else ThresholdHomeHub.Save(target);
        Rebuild();
    }

    /// <summary>Name the open hub, or clear this one, through the owner path.</summary>
    private static void SourceHub()
    {
        var source = ThresholdTravel.Source;
        var here = ThresholdTravel.SourceEntry;
        if (view == null || source == null || here == null) return;
        // Setting a hub asks for a name, and the answer comes back through `Answered`, which
        // rebuilds; clearing sends the edit request directly.
        if (view.SourceHub == SourceHubAction.SetHub)
            ThresholdPortalEdits.AskHubName(source);
        else if (view.SourceHub == SourceHubAction.ClearHub)
            ThresholdPortalEdits.Request(PortalEdit.ClearHub(here.Id));
    }

    /// <summary>Read this world's favourites from the player's own data.</summary>
    private static FavouriteSet Favourites(Player player)
        => FavouriteSet.Parse(player.m_customData.TryGetValue(FavouriteSet.CharacterDataKey, out var raw) ? raw : null);

    /// <summary>Make a row current without travelling.</summary>
    public static void Focus(int line) => Select(line);

    /// <summary>Make the row current and toggle its favourite.</summary>
    public static void Context(int line)
    {
        Focus(line);
        ToggleFavourite();
    }

    private static void ToggleFavourite()
    {
        var player = Player.m_localPlayer;
        var target = view?.Destination(selected);
        if (player == null || target == null) return;
        var favourites = Favourites(player);
        // Favourites are keyed by portal position, not by id, and written back to the character's
        // custom data before the rebuild shows them.
        favourites.Toggle(PortalKey.Of(target.Position));
        player.m_customData[FavouriteSet.CharacterDataKey] = favourites.Format();
        Rebuild();
    }

    private static void SetCaption(Button button, string caption)
    {
        var label = button.GetComponentInChildren<TMPro.TMP_Text>();
        if (label != null) label.text = caption;
    }

    private static void Place(RectTransform rect, Vector2 at, Vector2 size)
    {
        // Every placed element is anchored and pivoted at its parent's top-left, so `at` is
        // measured down from the top with negative y.
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = at; rect.sizeDelta = size;
    }

    /// <summary>Detach the window from travel when the plug-in is torn down.</summary>
    public static void Shutdown()
    {
        // Only this window's registration may go: another mod's answer outlives
        // the teardown of this window and stays there to take over.
        if (ThresholdTravel.Host == (Func<TeleportWorld, bool>)OpenMode) ThresholdTravel.Host = null;
        // Delegates compare equal by target and method, so only this window's own registration is
        // cleared.
        if (ThresholdTravel.CanHost == (Func<bool>)CanOpenMode) ThresholdTravel.CanHost = null;
        // `CloseHost` is cleared whichever registration it holds.
        ThresholdTravel.CloseHost = null;
        Teardown();
        failures.Reset();
        failureSession = long.MinValue;
    }

    /// <summary>Remove normal-map chrome.</summary>
    private static void Teardown()
    {
        search?.Destroy(); search = null;
        // Rows are not destroyed one by one; destroying the window's panel removes them as its
        // children.
        rows.Clear();
        padControls.Clear(); padReady = false; InvalidatePadList();
        pane?.Dispose(); pane = null;
        window?.Destroy(); window = null; content = null; viewport = null;
        lastSelected = null; emptyText = null;
        returnHub = null; sourceHub = null; home = null; favourite = null; closeButton = null;
        // `builtRevision` returns to `long.MinValue` so the next open always rebuilds.
        view = null; selected = -1; builtRevision = long.MinValue;
    }
}
