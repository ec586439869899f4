using System;
using System.Collections.Generic;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Map;
using ZalraRia.Threshold.Picker;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Portals;
using ZalraRia.Threshold.Runtime.Travel;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Label = TMPro.TMP_Text;

namespace ZalraRia.Threshold.Runtime.Map
{
   /// <summary>
   /// Portal pins on the large world map. The player turns them on; while a picker is open they
   /// show the picker's destinations instead of the world's portals.
   /// </summary>
   public static class ThresholdMapPins
   {
      public const string LayerName = "Threshold.MapPins";

      /// <summary>The portal piece whose icon stands in when the map's own icon table has none.</summary>
      private const string PortalPrefab = "portal_wood";

      /// <summary>How often the listed pins are rebuilt. The layout and the visibility check run
      /// every frame; enumerating and sorting the world's portals does not.</summary>
      private const float ListSeconds = 0.5f;

      /// <summary>Width of a pin's label.</summary>
      private const float LabelWidth = 160f;

      private static readonly WorldToMap WorldToMapPoint =
         AccessTools.MethodDelegate<WorldToMap>(AccessTools.Method(typeof(Minimap), "WorldToMapPoint", new[] { typeof(Vector3), typeof(float).MakeByRefType(), typeof(float).MakeByRefType() }));

      public static bool Showing { get; private set; }

      /// <summary>
      /// Pins the last draw placed on the map, whether or not anything then covered them.
      /// </summary>
      public static int Drawn { get; private set; }

      /// <summary>
      /// The pins the last rebuild worked from: the picker's own list while a picker is open, the
      /// world's portals otherwise.
      /// </summary>
      private static IReadOnlyList<MapPinSpec> pins = Array.Empty<MapPinSpec>();

      /// <summary>One child per pin, reused across frames.</summary>
      private static readonly List<Icon> icons = new List<Icon>();

      /// <summary>When the pin list was last rebuilt, in unscaled time.</summary>
      private static float listedAt = float.NegativeInfinity;
      private static readonly List<PinPoint> points = new List<PinPoint>();
      private static readonly List<PinPoint> spread = new List<PinPoint>();
      private static readonly List<LabelSide> sides = new List<LabelSide>();
      private static readonly PinLayoutCache layoutCache = new PinLayoutCache();

      /// <summary>Entry i of the layout belongs to <c>pins[placed[i]]</c>.</summary>
      private static readonly List<int> placed = new List<int>();

      private static RectTransform layer;
      private static bool drawFailed;

      /// <summary>
      /// Which list the pins were built from. Opening the travel session has to rebuild at once,
      /// or the session's pins would wait out the rest of the half second.
      /// </summary>
      private static bool listedForTravel;
      private static Sprite glyph;

      /// <summary>
      /// The "you are here" mark shown while a picker is open.
      /// </summary>
      private static RectTransform here;

      private static Image hereImage;
      private static Label hereLabel;

      private sealed class Icon
      {
         public RectTransform Root;
         public Image Image;
         public Label Label;
         public Button Button;
         public ThresholdMapPinClick Click;

         /// <summary>The portal this child points at.</summary>
         public PortalEntry Target;
      }

      private delegate void WorldToMap(Minimap minimap, Vector3 point, out float mx, out float my);

      /// <summary>
      /// Flips the portal pins setting and tells the player the new state.
      /// </summary>
      public static void Toggle()
      {
         ThresholdConfig settings = Plugin.Settings;
         if (settings == null)
         {
            return;
         }

         bool shown = !settings.Get(ThresholdSettings.Map.ShowPortalPins);
         if (!MeadworksConfig.Amend(settings.Entry(ThresholdSettings.Map.ShowPortalPins), shown, "Threshold menu").Applied)
         {
            return;
         }

         Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, ThresholdText.Text(shown ? "menu_portal_pins_on" : "menu_portal_pins_off"));
      }

      public static void LateTick()
      {
         Minimap minimap = Minimap.instance;
         ThresholdConfig settings = Plugin.Settings;
         if (KeyToggles(minimap, settings))
         {
            Toggle();
         }

         if (minimap == null || settings == null || Player.m_localPlayer == null || WorldToMapPoint == null
             || !OrdinaryMapPins.Shows(Plugin.AllowsUi, ThresholdModules.PortalRoutingActive(), settings.Get(ThresholdSettings.Map.ShowPortalPins), minimap.m_mode == Minimap.MapMode.Large, ThresholdTravel.InSession))
         {
            // Hiding the pins clears an earlier failure, so the next time they are shown they
            // are drawn again.
            drawFailed = false;
            Hide();
            return;
         }

         if (drawFailed)
         {
            return;
         }

         try
         {
            Draw(minimap, settings);
         }
         catch (Exception ex)
         {
            drawFailed = true;
            Plugin.Log?.Error("Threshold: map pins failed; they stay off until the map opens again: " + ex);
            Hide();
         }
      }

      /// <summary>
      /// The key is an ordinary shortcut, so it is settings rather than a constant. It only works
      /// inside the large map, not while a picker is open or a text field is being typed into.
      /// </summary>
      private static bool KeyToggles(Minimap minimap, ThresholdConfig settings)
      {
         if (minimap == null || settings == null || minimap.m_mode != Minimap.MapMode.Large
             || ThresholdPickerWindow.IsOpen || !ThresholdModules.PortalRoutingActive() || Minimap.InTextInput())
         {
            return false;
         }

         return MeadworksInput.Pressed(settings.Shortcut(ThresholdSettings.Map.PortalPinsKey), InputContext.Menu);
      }

      private static void Draw(Minimap minimap, ThresholdConfig settings)
      {
         // The first frame after the pins were hidden starts afresh: the rebuild clock is reset so
         // the list is built this frame, and the portal registry is refreshed first so that list
         // is current.
         if (!Showing)
         {
            Showing = true;
            listedAt = float.NegativeInfinity;
            ThresholdPortals.RefreshNow();
         }

         // Switching between picker and world lists must not wait for the half-second timer; a
         // stale list built for the other mode would show the wrong pins and make the wrong ones
         // clickable.
         if (listedForTravel != ThresholdPickerWindow.IsOpen)
         {
            listedAt = float.NegativeInfinity;
         }

         // listedAt starts at negative infinity, so the difference is infinite and the first call
         // always rebuilds. Unscaled time keeps the half-second cadence even when the game's time
         // scale is zero or changed.
         if (Time.unscaledTime - listedAt >= ListSeconds)
         {
            listedAt = Time.unscaledTime;
            listedForTravel = ThresholdPickerWindow.IsOpen;

            // While a picker is open the map shows the destinations the picker offers, each where
            // it really is; otherwise it shows the world's portals built from the map's own query.
            pins = ThresholdPickerWindow.IsOpen
               ? ThresholdPickerWindow.SessionPins
               : OrdinaryMapPins.Build(
                  PickerList.Build(Query(settings)),
                  settings.Get(ThresholdSettings.Access.AccessModesEnabled),
                  settings.Get(ThresholdSettings.Picker.HighlightStonePortals));
         }

         RectTransform root = Layer(minimap);
         if (root == null)
         {
            return;
         }

         RawImage map = minimap.m_mapImageLarge;
         Rect viewport = map.rectTransform.rect;
         MapView view = new MapView(map.uvRect.xMin, map.uvRect.yMin, map.uvRect.width, map.uvRect.height, viewport.width, viewport.height);
         bool labels = settings.Get(ThresholdSettings.Map.ShowMapLabels);
         string untagged = ThresholdText.Text("picker_untagged");

         points.Clear();
         placed.Clear();
         // Only pins inside the visible part of the map are laid out. placed keeps each visible
         // pin's index into pins, so the layout's entries and the children can be matched back to
         // their pins.
         for (int i = 0; i < pins.Count; i++)
         {
            MapPoint point = pins[i].Portal.Position;
            WorldToMapPoint(minimap, new Vector3(point.X, point.Y, point.Z), out float mx, out float my);
            if (!OrdinaryMapPins.Visible(mx, my, view))
            {
               continue;
            }

            points.Add(OrdinaryMapPins.ToGui(mx, my, view));
            placed.Add(i);
         }

         // The layout depends on where every pin falls and on the spread setting, so it is only
         // recomputed when either has changed; see PinLayoutCache.
         bool spreading = settings.Get(ThresholdSettings.Map.SpreadClusteredPins);
         // Spreading pins compares every pin with its neighbours, so it is skipped when the view,
         // the spread setting and every pin's position are unchanged since the last layout. spread
         // and sides then still hold that layout.
         if (!layoutCache.Matches(view, spreading, points))
         {
            // spread and sides are filled in the same order as points, so entry i of each belongs
            // to pins[placed[i]]. The 24 matches the pin size set in Take.
            PinSpread.LayoutInto(points, 24f, spreading, spread, sides);
            layoutCache.Remember(view, spreading, points);
         }

         Sprite sprite = PortalIcon(minimap);
         for (int i = 0; i < placed.Count; i++)
         {
            MapPinSpec pin = pins[placed[i]];
            // Children are reused by position, not by portal: child i shows whichever pin is i-th
            // visible this frame, so its name, target, colour and label are all rewritten every
            // frame.
            Icon icon = Take(root, i);
            icon.Target = pin.Portal;

            // The child always carries the click; it is only clickable while a picker is open.
            icon.Click.Target = pin.Portal;
            // Both are switched together: with raycastTarget off the button gets no pointer events
            // at all, and with interactable off it does not react even when hit.
            icon.Button.interactable = ThresholdPickerWindow.IsOpen;
            icon.Image.raycastTarget = ThresholdPickerWindow.IsOpen;
            icon.Root.name = Name(pin.Portal.Id);
            icon.Root.anchoredPosition = new Vector2(spread[i].X, spread[i].Y);

            // Sprite, label text and active state are only assigned when they differ, because
            // assigning them marks the UI for a rebuild even if the value is the same.
            if (icon.Image.sprite != sprite)
            {
               icon.Image.sprite = sprite;
            }

            PinColour tint = MapPinColours.Tint(pin);
            Color colour = new Color(tint.R, tint.G, tint.B, tint.A);
            icon.Image.color = colour;
            icon.Label.color = colour;

            string text = OrdinaryMapPins.Label(pin, labels, untagged);
            if (icon.Label.text != text)
            {
               icon.Label.text = text;
            }

            Place(icon.Label, sides[i]);
            if (!icon.Root.gameObject.activeSelf)
            {
               icon.Root.gameObject.SetActive(true);
            }
         }

         // Children past the visible count are kept for later frames and only hidden, so the count
         // of children never shrinks while the layer lives.
         for (int i = placed.Count; i < icons.Count; i++)
         {
            if (icons[i].Root != null && icons[i].Root.gameObject.activeSelf)
            {
               icons[i].Root.gameObject.SetActive(false);
            }
         }

         Drawn = placed.Count;
         // Drawn before the mark, which is set as the last sibling so it sits above every pin.
         DrawHere(minimap, root, view, sprite);

         RectTransform panel = ThresholdPickerWindow.Panel;
         // The layer was moved to the end of its parent in Layer; raising the picker panel
         // afterwards keeps it above the pins.
         if (ThresholdPickerWindow.IsOpen && panel != null)
         {
            panel.SetAsLastSibling();
         }
      }

      /// <summary>
      /// The "you are here" mark, placed where <see cref="PickerMapClicks.HereAt"/> puts it for the
      /// open picker's portal and the player's position. Hidden when there is no such spot or it
      /// is off the map's view.
      /// </summary>
      private static void DrawHere(Minimap minimap, RectTransform root, MapView view, Sprite sprite)
      {
         Player player = Player.m_localPlayer;
         bool open = ThresholdPickerWindow.IsOpen;
         PortalEntry source = open ? ThresholdPickerWindow.HerePortal : null;
         MapPoint? spot = null;
         if (player != null)
         {
            Vector3 position = player.transform.position;
            spot = new MapPoint(position.x, position.y, position.z);
         }

         // mx and my stay zero when there is no spot, but the visibility test below is then never
         // reached because the HasValue check comes first.
         MapPoint? at = PickerMapClicks.HereAt(open, source, spot);
         float mx = 0f, my = 0f;
         if (at.HasValue)
         {
            WorldToMapPoint(minimap, new Vector3(at.Value.X, at.Value.Y, at.Value.Z), out mx, out my);
         }

         if (!at.HasValue || !OrdinaryMapPins.Visible(mx, my, view))
         {
            if (here != null && here.gameObject.activeSelf)
            {
               here.gameObject.SetActive(false);
            }
            return;
         }

         RectTransform rect = Here(root);
         PinPoint gui = OrdinaryMapPins.ToGui(mx, my, view);
         rect.anchoredPosition = new Vector2(gui.X, gui.Y);

         // Without a picker portal or a glyph the image is turned off and only the label shows.
         bool showImage = source != null && sprite != null;
         if (hereImage.enabled != showImage)
         {
            hereImage.enabled = showImage;
         }

         if (showImage)
         {
            if (hereImage.sprite != sprite)
            {
               hereImage.sprite = sprite;
            }

            // The picker's own pin colour, so the map and the list agree on which destination
            // this is.
            PinColour tint = MapPinColours.ForPin(ThresholdPickerWindow.HerePin, returnHub: false);
            hereImage.color = new Color(tint.R, tint.G, tint.B, tint.A);
         }

         string text = ThresholdText.Text("map_you_are_here");
         if (hereLabel.text != text)
         {
            hereLabel.text = text;
         }

         if (!rect.gameObject.activeSelf)
         {
            rect.gameObject.SetActive(true);
         }

         if (rect.GetSiblingIndex() != root.childCount - 1)
         {
            rect.SetAsLastSibling();
         }
      }

      private static RectTransform Here(RectTransform root)
      {
         // The mark is rebuilt when the layer was recreated, since it lives under the layer and
         // went with the old one.
         if (here != null && here.parent == root)
         {
            return here;
         }

         GameObject created = new GameObject("YouAreHere", typeof(RectTransform), typeof(Image));
         here = (RectTransform)created.transform;
         here.SetParent(root, false);
         here.anchorMin = here.anchorMax = Vector2.zero;
         here.pivot = new Vector2(0.5f, 0.5f);
         here.sizeDelta = new Vector2(24f, 24f);

         hereImage = created.GetComponent<Image>();
         hereImage.raycastTarget = false;
         hereImage.preserveAspect = true;

         // The label sits above the mark (anchor at the top edge, pivot at its bottom), unlike pin
         // labels, which start below their pin.
         hereLabel = KitCanvas.Text(here, "Label", "", 14f, KitUnity.Colour(KitPalette.TabLitText), TextAlignmentOptions.Bottom, false);
         hereLabel.raycastTarget = false;
         if (KitCanvas.Heading != null)
         {
            hereLabel.font = KitCanvas.Heading;
         }

         RectTransform labelRect = (RectTransform)hereLabel.transform;
         labelRect.anchorMin = labelRect.anchorMax = new Vector2(0.5f, 1f);
         labelRect.pivot = new Vector2(0.5f, 0f);
         labelRect.anchoredPosition = new Vector2(0f, 4f);
         labelRect.sizeDelta = new Vector2(LabelWidth, 20f);
         return here;
      }

      private static PickerQuery Query(ThresholdConfig settings)
      {
         Player player = Player.m_localPlayer;
         // LateTick checks that the local player exists before Draw runs, so player is not null
         // here.
         Vector3 position = player.transform.position;

         // The travel panel's query, without an origin portal and without search text.
         AccessViewer viewer = new AccessViewer(player.GetPlayerID(), ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost());
         return new PickerQuery(
            ThresholdPortals.Current,
            null,
            new MapPoint(position.x, position.y, position.z),
            viewer,
            settings.Get(ThresholdSettings.Access.AccessModesEnabled),
            "",
            settings.Get(ThresholdSettings.Picker.Sort),
            FavouriteSet.Parse(player.m_customData.TryGetValue(FavouriteSet.CharacterDataKey, out string favourites) ? favourites : null),
            settings.Get(ThresholdSettings.General.ListUntaggedPortals),

            // Limits the list to explored portals when the setting asks for it.
            settings.Get(ThresholdSettings.General.OnlyExploredPortals) ? ThresholdMapPane.Explored : null,
            PrefabFilter.Parse(settings.Get(ThresholdSettings.General.PortalPrefabs)),
            settings.Get(ThresholdSettings.Picker.HighlightStonePortals));
      }

      /// <summary>The name a pin's child is recognisable by in the hierarchy.</summary>
      public static string Name(PortalId id)
      {
         // Built from both parts of the id, so two portals differing only in one part still get
         // distinct names.
         return "Pin_" + id.User + "_" + id.Id;
      }

      /// <summary>
      /// A layer beside the large map's own pin root, so it sits inside the map's viewport. It is
      /// recreated when its parent changes, so that scene changes never leave pins behind.
      /// </summary>
      private static RectTransform Layer(Minimap minimap)
      {
         // The layer is a sibling of the large map's pin root rather than a child of it, so it
         // inherits the map's viewport without being touched by whatever manages that root.
         RectTransform parent = minimap.m_pinRootLarge != null ? minimap.m_pinRootLarge.parent as RectTransform : null;
         if (parent == null)
         {
            return null;
         }

         // Destroy runs before a new layer is made so no children of an old layer remain in icons
         // or here; otherwise Take would return children parented elsewhere.
         if (layer == null || layer.parent != parent)
         {
            Destroy();
            GameObject created = new GameObject(LayerName, typeof(RectTransform));
            layer = (RectTransform)created.transform;
            layer.SetParent(parent, false);
            layer.anchorMin = Vector2.zero;
            layer.anchorMax = Vector2.one;
            layer.offsetMin = Vector2.zero;
            layer.offsetMax = Vector2.zero;
         }

         // Kept last among its siblings so the pins draw over the map's own pins.
         if (layer.GetSiblingIndex() != parent.childCount - 1)
         {
            layer.SetAsLastSibling();
         }

         if (!layer.gameObject.activeSelf)
         {
            layer.gameObject.SetActive(true);
         }

         return layer;
      }

      private static Icon Take(RectTransform root, int index)
      {
         // Grows the pool until index exists; children are never removed while the layer lives.
         while (icons.Count <= index)
         {
            GameObject child = new GameObject("Pin", typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rect = (RectTransform)child.transform;
            rect.SetParent(root, false);
            rect.anchorMin = rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(24f, 24f);

            Image image = child.GetComponent<Image>();
            // Off by default; Draw turns it on only while a picker is open.
            image.raycastTarget = false;
            image.preserveAspect = true;

            Label label = KitCanvas.Text(rect, "Label", "", 14f, Color.white, TextAlignmentOptions.Center, false);
            label.raycastTarget = false;
            RectTransform labelRect = (RectTransform)label.transform;
            labelRect.anchorMin = labelRect.anchorMax = new Vector2(0.5f, 0f);
            labelRect.pivot = new Vector2(0.5f, 1f);
            labelRect.anchoredPosition = new Vector2(0f, -2f);
            labelRect.sizeDelta = new Vector2(LabelWidth, 20f);

            Icon icon = new Icon
            {
               Root = rect,
               Image = image,
               Label = label,
               Button = child.GetComponent<Button>(),
               Click = child.AddComponent<ThresholdMapPinClick>()
            };
            icon.Button.targetGraphic = image;
            icons.Add(icon);
         }

         return icons[index];
      }

      /// <summary>
      /// The portal glyph from the map's own icon table, falling back to the portal piece's icon
      /// when the table has none.
      /// </summary>
      private static Sprite PortalIcon(Minimap minimap)
      {
         // Only a glyph from the icon table is cached. The piece's icon fallback is looked up
         // again every call, so a table icon that appears later is still picked up.
         if (glyph != null)
         {
            return glyph;
         }

         foreach (Minimap.SpriteData icon in minimap.m_icons)
         {
            // Icon4 is the map's entry used as the portal glyph.
            if (icon.m_name == Minimap.PinType.Icon4 && icon.m_icon != null)
            {
               return glyph = icon.m_icon;
            }
         }

         GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(PortalPrefab) : null;
         if (prefab == null)
         {
            return null;
         }

         Piece piece = prefab.GetComponent<Piece>();
         return piece != null ? piece.m_icon : null;
      }

      /// <summary>
      /// Anchors the label outside the pin on the side the layout freed for it. Below the pin by
      /// default.
      /// </summary>
      private static void Place(Label label, LabelSide side)
      {
         RectTransform rect = (RectTransform)label.transform;
         Vector2 anchor;
         Vector2 pivot;
         Vector2 offset;
         TextAlignmentOptions alignment;
         switch (side)
         {
            case LabelSide.Above:
               anchor = new Vector2(0.5f, 1f);
               pivot = new Vector2(0.5f, 0f);
               offset = new Vector2(0f, 2f);
               alignment = TextAlignmentOptions.Bottom;
               break;
            case LabelSide.Left:
               anchor = new Vector2(0f, 0.5f);
               pivot = new Vector2(1f, 0.5f);
               offset = new Vector2(-2f, 0f);
               alignment = TextAlignmentOptions.Right;
               break;
            case LabelSide.Right:
               anchor = new Vector2(1f, 0.5f);
               pivot = new Vector2(0f, 0.5f);
               offset = new Vector2(2f, 0f);
               alignment = TextAlignmentOptions.Left;
               break;
            default:
               anchor = new Vector2(0.5f, 0f);
               pivot = new Vector2(0.5f, 1f);
               offset = new Vector2(0f, -2f);
               alignment = TextAlignmentOptions.Top;
               break;
         }

         // anchorMin and anchorMax are always set together, so checking one is enough.
         if (rect.anchorMin != anchor)
         {
            rect.anchorMin = rect.anchorMax = anchor;
         }

         if (rect.pivot != pivot)
         {
            rect.pivot = pivot;
         }

         if (rect.anchoredPosition != offset)
         {
            rect.anchoredPosition = offset;
         }

         if (label.alignment != alignment)
         {
            label.alignment = alignment;
         }
      }

      /// <summary>
      /// Drawn is zeroed on every call, even when the pins were already hidden.
      /// </summary>
      private static void Hide()
      {
         // Cleared with the pins themselves: callers look at Drawn to see whether the map shows
         // any.
         Drawn = 0;
         if (!Showing)
         {
            return;
         }

         Showing = false;
         // The layer is only deactivated, not destroyed, so its children are reused when the pins
         // show again.
         if (layer != null && layer.gameObject.activeSelf)
         {
            layer.gameObject.SetActive(false);
         }
      }

      private static void Destroy()
      {
         if (layer != null)
         {
            // UnityEngine.Object.Destroy takes effect at the end of the frame; the references are
            // cleared at once so nothing reuses the dying objects.
            UnityEngine.Object.Destroy(layer.gameObject);
         }

         layer = null;
         icons.Clear();
         here = null;
         hereImage = null;
         hereLabel = null;
      }

      /// <summary>New session: nothing from the last one survives.</summary>
      public static void Shutdown()
      {
         // drawFailed is cleared too, so a failure in one session does not keep the pins off in
         // the next. glyph is dropped because its sprite may belong to the old scene.
         Showing = false;
         drawFailed = false;
         Drawn = 0;
         pins = Array.Empty<MapPinSpec>();
         glyph = null;
         Destroy();
      }
   }

   /// <summary>
   /// Passes hover and right-click on a picker line to the picker window.
   /// </summary>
   public sealed class ThresholdDestinationContext : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
   {
      /// <summary>The picker line this handler belongs to.</summary>
      public int Line;

      public void OnPointerEnter(PointerEventData data)
      {
         ThresholdPickerWindow.Focus(Line);
      }

      public void OnPointerClick(PointerEventData data)
      {
         // Only the right button opens the context; left clicks are left to the line's own
         // handling.
         if (data.button == PointerEventData.InputButton.Right)
         {
            ThresholdPickerWindow.Context(Line);
         }
      }
   }
}
