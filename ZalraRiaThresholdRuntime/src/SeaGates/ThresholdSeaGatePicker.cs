/*
 * Shows the local helmsman a window listing sea gates while their ship's ZDO reports the Choosing
 * state, and sends the chosen gate id, or 0 to sail on, to the ship through the
 * threshold.SeaGatePick RPC. Tick drives everything each frame: it opens the window once per stop,
 * asks the server for the gate index every few seconds, redraws when the index's ids or names
 * change, and closes quietly when the choice ends or the player leaves that helm. All state is
 * static, so there is one picker at a time. A close by the player counts as sailing on and blocks
 * reopening for that stop; quiet closes do neither. Anyone aboard who is not steering gets a
 * one-time wait message instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Threshold.Runtime.SeaGates
{
    public static class ThresholdSeaGatePicker
    {
        /// <summary>
        /// Layout sizes in canvas units; rows are placed 34 apart but drawn 32 tall, leaving a
        /// 2-unit gap between them.
        /// </summary>
        private const float RowHeight  = 34f;
        private const float Width      = 420f;
        private const float ListHeight = 340f;

        /// <summary>How often the gate list is asked for again while the picker is open.</summary>
        private const float RequestSeconds = 3f;

        /// <summary>
        /// Gate buttons from the last Draw, destroyed and rebuilt on every redraw.
        /// </summary>
        private static readonly List<Button> rows = new();
        private static KitWindow window;
        private static RectTransform content;
        private static TMPro.TMP_Text emptyText;
        private static Button sailOn;

        /// <summary>
        /// Captured by Open: the ship, its stop counter and the gate it is stopped at. Tick closes
        /// the window once the piloted ship or the stop counter no longer match these.
        /// </summary>
        private static Ship ship;
        private static int stopId;
        private static long sourceId;

        /// <summary>
        /// closedStop is the stop that was dismissed or failed, which Tick will not reopen;
        /// toldStop is the last stop the crew message was shown for. Both start at 0 and only
        /// Shutdown resets them.
        /// </summary>
        private static int closedStop;
        private static int toldStop;

        /// <summary>Set while closing on purpose, so our own close is not counted as the player saying "sail on" again.</summary>
        private static bool quiet;
        /// <summary>
        /// builtFrom holds the Fingerprint the list was drawn from; -1 makes the next comparison
        /// redraw.
        /// </summary>
        private static float requestedAt;
        private static int builtFrom = -1;

        /// <summary>
        /// Runs every frame. Opens for the player at the helm of a ship that is sitting at a
        /// choice, closes when the choice is made or the ship leaves; anyone else aboard is told to wait.
        /// </summary>
        public static void Tick()
        {
            Player player = Player.m_localPlayer;
            // With the feature off, no local player or the UI plugin inactive, any open picker is
            // shut without counting as sail on.
            if (!SeaGateConfig.On || player == null || !CrucibleUiPlugin.Active)
            {
                CloseQuiet();
                return;
            }

            Ship piloting = player.GetControlledShip();
            ZDO state = StopOf(piloting);

            if (window != null && window.IsOpen)
            {
                // StopOf returns null once the state leaves Choosing, so a made choice or a
                // different ship or stop closes the window.
                if (state == null || piloting != ship || state.GetInt(SeaGateFields.StopKey) != stopId)
                {
                    CloseQuiet();
                    return;
                }
                
                if (Time.time - requestedAt > RequestSeconds) Request();
                if (Fingerprint() != builtFrom) Draw();
                return;
            }

            // Reached when the player is not steering a choosing ship, which includes standing
            // aboard while someone else steers.
            if (state == null)
            {
                TellCrew(player);
                return;
            }

            int id = state.GetInt(SeaGateFields.StopKey);
            // A stop the player already dismissed stays closed; the next stop brings a new id and
            // opens again.
            if (id != closedStop) Open(piloting, id, state.GetLong(SeaGateFields.StopGateKey, 0L));
        }

        private static void Open(Ship stopped, int id, long gate)
        {
            try
            {
                // Build runs once until Teardown. If no window can be created, nothing is
                // recorded, so the next Tick tries again.
                if (window == null) Build();
                if (window == null) return;
                
                ship = stopped;
                stopId = id;
                sourceId = gate;
                builtFrom = -1;
                
                window.Open();
                Request();   /* the index arrives later and draws again */
                Draw();
            }
            catch (Exception exception)
            {
                SeaGateLog.LogError("the sea gate picker failed; the ship sails on: " + exception);
                // Marking the stop closed keeps Tick from calling Open again every frame for the
                // same stop after Teardown clears the window.
                closedStop = id;
                Send(stopped, id, 0L);
                Teardown();
            }
        }

        private static void Build()
        {
            // Both the icon button and Sail on just close the window, so the Closed handler is the
            // single place that sends sail on.
            window = KitWindow.Create("com.cyribex.threshold.seagates", new Vector2(Width, 490f), null, false, true);
            if (window == null) return;
            window.Closed += OnClosed;

            RectTransform panel = window.Panel;

            TMPro.TMP_Text title = KitCanvas.Text(panel, "Title", ThresholdText.Text("sg_picker_title"),
                21f, Color.white, TMPro.TextAlignmentOptions.Left);
            if (KitCanvas.Heading != null) title.font = KitCanvas.Heading;
            // Place measures offsets from the panel's top-left corner, so negative y moves down.
            Place(title.rectTransform, new Vector2(18f, -14f), new Vector2(350f, 32f));

            KitIconButton cancel =
                KitIconButton.Create(panel, "Close", KitGlyph.Close, new Vector2(376f, -12f), 32f,
                    _ => window?.Close());
            // Focus slot column 1, row 0 keeps the close button apart from the gate column.
            window.Focusable(cancel.Button, 1, 0);

            GameObject viewport = new("Gates", typeof(RectTransform), typeof(Image), typeof(RectMask2D),
                typeof(ScrollRect));
            RectTransform view = viewport.transform as RectTransform;
            view.SetParent(panel, false);
            Place(view, new Vector2(18f, -56f), new Vector2(384f, ListHeight));
            viewport.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.12f);

            // Content is resized in Draw to fit the rows; the ScrollRect scrolls it vertically
            // inside the 340-tall viewport.
            content = new GameObject("Content", typeof(RectTransform)).transform as RectTransform;
            content.SetParent(view, false);
            Place(content, Vector2.zero, new Vector2(384f, ListHeight));

            ScrollRect scroll = viewport.GetComponent<ScrollRect>();
            scroll.viewport = view;
            scroll.content = content;
            scroll.horizontal = false;

            emptyText = KitCanvas.Text(view, "Empty", ThresholdText.Text("sg_picker_empty"), 15f, Color.white,
                TMPro.TextAlignmentOptions.Center, wrap: true);
            Place(emptyText.rectTransform, new Vector2(10f, -140f), new Vector2(364f, 60f));

            sailOn = KitButton.Create(panel, "SailOn", ThresholdText.Text("sg_sail_on"),
                () => window?.Close(), new Vector2(18f, -416f), new Vector2(384f, 40f));
        }

        private static void Draw()
        {
            // Does nothing before Open has set a ship, and builtFrom then stays unchanged so Tick
            // retries the draw.
            if (window == null || content == null || ship == null) return;
            builtFrom = Fingerprint();

            foreach (Button row in rows)
            {
                if (row == null) continue;

                /* Removed from the focus order at once and detached from the list before it is
                 * destroyed, so the new rows never share the list with it. */
                window.Unfocusable(row);
                GameObject dying = row.gameObject;
                dying.name = "Gate_dead";
                dying.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(dying);
            }
            rows.Clear();

            Vector3 at = ship.transform.position;
            // The gate the ship is stopped at is left out, and the rest are sorted nearest first
            // by flat distance.
            List<SeaGateInfo> choices =
                SeaGateIndex.Gates.Where(g => g.Id != sourceId).OrderBy(g => Flat(g.Position, at)).ToList();

            if (emptyText != null) emptyText.gameObject.SetActive(choices.Count == 0);

            // Unnamed gates get the localized default name, or the literal text when localization
            // is not ready.
            string fallback = global::Localization.instance != null
                              ? global::Localization.instance.Localize(SeaGateWords.DefaultName)
                              : "Sea gate";

            for (int i = 0; i < choices.Count; i++)
            {
                long id = choices[i].Id;
                // Rich-text tags are stripped from names, and the distance is rounded to a whole
                // number with the invariant culture, so 1234.6 shows as 1235.
                string label = (string.IsNullOrEmpty(choices[i].Name) ? fallback : choices[i].Name.RemoveRichTextTags().Trim()) + "  " + 
                               ThresholdText.Format("picker_distance", Math.Round(Flat(choices[i].Position, at)).ToString("0", CultureInfo.InvariantCulture));

                // Capturing the per-iteration id, not i, gives each button its own gate. Row i
                // sits at y = -i * 34, so the third row is at -68.
                Button row = KitButton.Create(content, "Gate_" + i, label,
                    () => Pick(id), new Vector2(0f, -i * RowHeight), new Vector2(384f, 32f));
                if (row == null) continue;

                TMPro.TMP_Text text = row.GetComponentInChildren<TMPro.TMP_Text>();
                if (text != null) text.text = label;
                
                // Gate rows fill focus column 0 from row 1 down, below the close button's row 0.
                window.Focusable(row, 0, i + 1);
                rows.Add(row);
            }

            // Content is never shorter than the viewport; 12 gates need 408, which is more than
            // 340, so the list scrolls.
            content.sizeDelta = new Vector2(384f, Math.Max(ListHeight, choices.Count * RowHeight));

            if (sailOn != null)
            {
                // Sail on is removed and added again so its focus slot follows the new row count,
                // just after the last gate.
                window.Unfocusable(sailOn);
                window.Focusable(sailOn, 0, rows.Count + 1);
            }
        }

        /// <summary>
        /// Ids and names of the known gates. Tick compares it with the one the list was drawn
        /// from and redraws when the server's answer changes it.
        /// </summary>
        private static int Fingerprint()
        {
            int value = 17;
            // Built only from ids, names and the count, so changing positions alone does not
            // redraw; int arithmetic wraps on overflow here.
            foreach (SeaGateInfo gate in SeaGateIndex.Gates) value = value * 31 + gate.Id.GetHashCode() + (gate.Name ?? "").GetHashCode();
            return value * 31 + SeaGateIndex.Gates.Count;
        }

        private static void Pick(long gateId)
        {
            // Only sends the choice; the window stays open until Tick sees the state leave
            // Choosing or the stop change.
            if (ship != null && gateId != sourceId) Send(ship, stopId, gateId);
        }

        private static void OnClosed()
        {
            if (quiet)
                return;

            // Recording the stop before sending sail on keeps Tick from reopening the picker for
            // it.
            closedStop = stopId;
            if (ship != null)
                Send(ship, stopId, 0L);
        }

        private static void CloseQuiet()
        {
            if (window == null || !window.IsOpen)
                return;

            // try/finally clears the flag even if a Closed handler throws, so later player closes
            // still send sail on.
            quiet = true;
            try
            {
                window.Close();
            }
            finally
            {
                quiet = false;
            }

            // Clearing ship makes a late Pick or Draw do nothing until the next Open.
            ship = null;
        }

        private static void Request()
        {
            requestedAt = Time.time;
            SeaGateIndex.RequestFromServer();
        }

        private static void Send(Ship target, int stop, long gateId)
        {
            // Without a valid net view the pick is dropped silently.
            ZNetView view = target != null ? target.m_nview : null;
            if (view != null && view.IsValid())
                view.InvokeRPC("threshold.SeaGatePick", stop, gateId);
        }

        /// <summary>
        /// Someone else is at the helm and the local player is aboard. Said once per stop, as a
        /// message in the top-left corner.
        /// </summary>
        private static void TellCrew(Player player)
        {
            // Uses the ship the player is aboard rather than one they control, since someone else
            // holds the helm.
            Ship piloting = Ship.GetLocalShip();
            ZDO state = StopOf(piloting);
            if (state == null)
                return;

            int id = state.GetInt(SeaGateFields.StopKey);
            // Keyed by stop id, so each stop gives one message however many frames pass.
            if (id == toldStop)
                return;
            toldStop = id;

            ShipControlls controls = piloting.m_shipControlls;
            long helmsman = controls != null ? controls.GetUser() : 0L;
            // A helm user id of 0 means no one is steering, and the generic helmsman word is used.
            Player helmsmanPlayer = helmsman != 0L ? Player.GetPlayer(helmsman) : null;

            string name = helmsmanPlayer != null ? helmsmanPlayer.GetPlayerName() : ThresholdText.Text("sg_helmsman");
            player.Message(MessageHud.MessageType.TopLeft, ThresholdText.Format("sg_crew_wait", name));
        }
        
        private static ZDO StopOf(Ship stopped)
        {
            ZNetView view = stopped != null ? stopped.m_nview : null;
            ZDO zdo = view != null && view.IsValid() ? view.GetZDO() : null;
            // Returns the ZDO only while the ship is choosing, so null stands for both no ship and
            // no choice.
            return zdo == null || SeaGateFields.GetState(zdo) != JumpState.Choosing ? null : zdo;
        }

        internal static float Flat(Vector3 a, Vector3 b)
        {
            // Height is ignored: points (0,5,0) and (3,-2,4) are 5 apart.
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        private static void Place(RectTransform rect, Vector2 at, Vector2 size)
        {
            // Anchors and pivot at the top-left corner, so the position is an offset from the
            // parent's top-left.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = at;
            rect.sizeDelta = size;
        }

        private static void Teardown()
        {
            // Nulling every reference makes the next Open build a fresh window; stop markers are
            // kept.
            rows.Clear();
            window?.Destroy();
            window = null;
            content = null;
            emptyText = null;
            sailOn = null;
            ship = null;
        }

        /// <summary>Called when the plugin unloads.</summary>
        public static void Shutdown()
        {
            Teardown();
            // Forgetting both markers lets a reloaded plugin open the picker and tell the crew
            // again for current stops.
            closedStop = toldStop = 0;
        }
    }
}
