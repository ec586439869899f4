/*
 * Draws the portal picker's map inside a kit map view, reusing the game's minimap texture, its fog
 * texture and, when available, a copy of its large-map material, reached through reflected private
 * members. Show takes a pin plan, turns each portal and the player into a pin placed with the
 * game's world-to-map conversion, caches each portal's explored flag, applies labels and zoom from
 * the settings, and centres the camera. Tick then keeps the player marker moving. Selections in
 * the view come back through Picked as destinations for OnPick, and home-hub toggles go through
 * ThresholdHomeHub and OnHomeChanged. Dispose releases the view and the copied material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Map;
using ZalraRia.Threshold.Portals;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Threshold.Runtime.Map
{
    /// <summary>
    /// The portal map: the engine's own <see cref="Minimap"/> texture, its pins, its
    /// exploration mask.
    /// </summary>
    public sealed class ThresholdMapPane : IDisposable
    {
        /// <summary>
        /// Private minimap members bound by name; Create checks them before building a pane.
        /// </summary>
        private static readonly AccessTools.FieldRef<Minimap, Texture2D> FogTexture =
            AccessTools.FieldRefAccess<Minimap, Texture2D>("m_fogTexture");
        private static readonly WorldToMap WorldToMapPoint =
            AccessTools.MethodDelegate<WorldToMap>(AccessTools.Method(typeof(Minimap), "WorldToMapPoint",
                new[] { typeof(Vector3), typeof(float).MakeByRefType(), typeof(float).MakeByRefType() }));
        private static readonly Func<Minimap, Vector3, bool> IsExploredAt =
            AccessTools.MethodDelegate<Func<Minimap, Vector3, bool>>(
                AccessTools.Method(typeof(Minimap), "IsExplored", new[] { typeof(Vector3) }));

        private const string PortalPrefab = "portal_wood";

        private delegate void WorldToMap(Minimap minimap, Vector3 point, out float mx, out float my);

        private readonly KitMapView view;
        private Material gameMap;
        private MapPinPlan plan;
        /// <summary>
        /// Explored flag per portal pin, keyed by its map point; refilled on each Show.
        /// </summary>
        private readonly Dictionary<KitVector, bool> explored = new Dictionary<KitVector, bool>();

        public Action<PortalEntry> OnPick { get; set; }

        public PortalEntry ReturnHub => plan?.ReturnHub;
        public Action<PortalEntry> OnHomeChanged { get; set; }

        private ThresholdMapPane(KitMapView view)
        {
            this.view = view;
            view.OnSelect = Picked;
        }

        /// <summary>Null when the map textures are not there yet.</summary>
        public static ThresholdMapPane Create(RectTransform parent, Vector2 at, Vector2 size)
        {
            if (Minimap.instance == null)
                return null;
            try
            {
                // A missing binding gives no pane; an exception while reading the bindings is
                // logged and also gives no pane.
                if (FogTexture == null || WorldToMapPoint == null || IsExploredAt == null)
                    return null;
            }
            catch (Exception fault)
            {
                Plugin.Log?.Error($"Threshold: the game's map members changed; no map pane: "
                    + $"{fault.GetType().Name}: {fault.Message}");
                return null;
            }
            var view = KitMapView.Create(parent, "ThresholdMap", at, size);
            return view != null ? new ThresholdMapPane(view) : null;
        }

        private void UseGameMap(Minimap minimap)
        {
            // The large map's material is copied once and reused by later Show calls. Zoom 1, a
            // zero centre and the fixed pixel size are set wherever the shader has those
            // properties, and Dispose destroys the copy. Without a large-map material nothing is
            // set and the view keeps its current material.
            if (gameMap == null)
            {
                var source = minimap.m_mapImageLarge != null ? minimap.m_mapImageLarge.material : null;
                if (source == null)
                    return;
                gameMap = new Material(source) { name = "Threshold_MapPane" };
                if (gameMap.HasProperty("_zoom"))
                    gameMap.SetFloat("_zoom", 1f);
                if (gameMap.HasProperty("_pixelSize"))
                    gameMap.SetFloat("_pixelSize", LargeMapPixels);
                if (gameMap.HasProperty("_mapCenter"))
                    gameMap.SetVector("_mapCenter", Vector4.zero);
            }
            view.SetMapMaterial(gameMap);
        }

        public void Show(MapPinPlan next)
        {
            // The plan is stored before the settings check, so SelectPortal, picks and the home
            // actions still work from it when settings or the minimap are missing.
            plan = next ?? throw new ArgumentNullException(nameof(next));
            var settings = Plugin.Settings;
            var minimap = Minimap.instance;
            if (settings == null || minimap == null)
                return;
            var source = MapPaneRules.Image(
                settings.Get(ThresholdSettings.Map.UseGameMap),
                settings.Get(ThresholdSettings.Map.HideUnexploredMap));
            if (MapPaneRules.UsesGameMaterial(source))
            {
                UseGameMap(minimap);
                // The fog texture goes to the view only when no game material could be copied.
                view.SetMap(minimap.m_mapTexture, gameMap != null ? null : FogTexture(minimap));
            }
            else
            {
                view.SetMapMaterial(null);
                // Without the game material, the Plain image shows neither map nor fog; any other
                // image keeps the fog texture.
                view.SetMap(null, source == MapImage.Plain ? null : FogTexture(minimap));
            }
            var portalIcon = PortalIcon();
            var myIcon = minimap.m_largeMarker != null
                ? minimap.m_largeMarker.GetComponent<Image>()?.sprite : null;
            var untagged = ThresholdText.Text("picker_untagged");
            var pins = new List<KitMapPin>(next.Pins.Count);
            explored.Clear();
            foreach (var spec in next.Pins)
            {
                // Specs without a portal are placed at the player's current map point.
                var point = spec.Portal != null ? ToMap(minimap, spec.Portal.Position)
                                               : PlayerMapPoint(minimap, out _);
                // Player pins carry no label; portals with an empty label show the localized
                // untagged text.
                var label = spec.Kind == MapPinKind.Player
                    ? "" : spec.Label.Length > 0 ? spec.Label : untagged;
                var pin = new KitMapPin(point,
                    spec.Kind == MapPinKind.Player ? myIcon : portalIcon, label, spec.AlwaysShow);
                // pins.Count is the index this pin is about to take, so the return hub is
                // recognised by its position in the plan.
                var tint = MapPinColours.ForPin(spec, pins.Count == next.ReturnHubIndex);
                pin.Tint = new Color(tint.R, tint.G, tint.B, tint.A);
                if (spec.IsHome)
                    pin.Label = $"{label} ({ThresholdText.Text("picker_home_hub")})";
                pins.Add(pin);
                // Only portal pins get an entry; the key is the same map vector the view later
                // passes to IsExplored.
                if (spec.Portal != null)
                    explored[KitUnity.Vector(point)] = IsExploredAt(minimap, Position(spec.Portal.Position));
            }
            view.SetPins(pins);
            view.SetExplored(MapPaneRules.UsesExploredMask(
                settings.Get(ThresholdSettings.General.OnlyExploredPortals)) ? IsExplored : null);
            view.ShowLabels = settings.Get(ThresholdSettings.Map.ShowMapLabels);
            view.Camera.SetZoom(MapPaneRules.StartZoom(settings.Get(ThresholdSettings.Map.StartZoom)));
            // Centres on the plan's current portal when it has one, otherwise on the player; for
            // example, HereIndex -1 with PlayerIndex 3 centres on pins[3].
            var centre = next.HereIndex >= 0 ? next.HereIndex : next.PlayerIndex;
            view.Camera.CenterOn(KitUnity.Vector(pins[centre].At));
            // Clears any selection without moving the camera, then places the player marker at
            // once.
            view.Select(-1, centre: false);
            Tick();
        }

        /// <summary>Slides the player marker.</summary>
        public void Tick()
        {
            var minimap = Minimap.instance;
            if (plan == null || minimap == null)
                return;
            // The marker's rotation is the negated player yaw.
            var at = PlayerMapPoint(minimap, out var rotation);
            view.MovePin(plan.PlayerIndex, at, rotation);
        }

        public void SelectPortal(PortalId id, bool centre)
        {
            if (plan != null)
                view.Select(plan.IndexOf(id), centre);
        }

        /// <summary>
        /// Picks the plan's return hub as if it had been chosen on the map; a throwing handler is
        /// logged rather than passed back to the caller.
        /// </summary>
        public void ReturnToHub()
        {
            var hub = plan?.ReturnHub;
            if (hub == null)
                return;
            try
            {
                OnPick?.Invoke(hub);
            }
            catch (Exception fault)
            {
                Plugin.Log?.Error("Threshold: Return To Hub failed: " + fault);
            }
        }

        public string HomeActionKey(int index)
        {
            // Non-candidates get no key; a candidate gets the text key for clearing or setting
            // home, depending on whether it is home now.
            if (plan?.HomeCandidateAt(index) == null)
                return null;
            return plan.Pins[index].IsHome
                ? "picker_clear_home"
                : "picker_set_home";
        }

        public void ToggleHomeAt(int index)
        {
            var hub = plan?.HomeCandidateAt(index);
            if (hub == null)
                return;
            try
            {
                // The current home is cleared and reported as null; any other candidate is
                // reported only if Save stored it.
                if (plan.Pins[index].IsHome)
                {
                    ThresholdHomeHub.Clear();
                    OnHomeChanged?.Invoke(null);
                }
                else if (ThresholdHomeHub.Save(hub))
                    OnHomeChanged?.Invoke(hub);
            }
            catch (Exception fault)
            {
                Plugin.Log?.Error("Threshold: home hub change failed: " + fault);
            }
        }

        public void Pad(Vector2 stick, float zoomAxis, bool select, float deltaTime)
            => view.Pad(stick, zoomAxis, select, deltaTime);

        /// <summary>
        /// Destroys the material copied in UseGameMap, which this pane owns; OnHomeChanged is left
        /// set.
        /// </summary>
        public void Dispose()
        {
            OnPick = null;
            plan = null;
            view.Dispose();
            if (gameMap != null)
            {
                UnityEngine.Object.Destroy(gameMap);
                gameMap = null;
            }
        }

        /// <summary>
        /// Called by the view on selection; indices for which the plan gives no destination are
        /// ignored.
        /// </summary>
        private void Picked(int index)
        {
            var destination = plan?.DestinationAt(index);
            if (destination == null)
                return;
            try
            {
                OnPick?.Invoke(destination);
            }
            catch (Exception fault)
            {
                Plugin.Log?.Error("Threshold: map pick failed: " + fault);
            }
        }

        /// <remarks>Flag state, not a per-frame ZoneSystem query.</remarks>
        private bool IsExplored(KitVector at)
            => explored.TryGetValue(at, out var flag) && flag;

        /// <summary>
        /// Reports explored when the minimap or the reflected check is missing, so callers that
        /// filter by exploration keep every portal in that case.
        /// </summary>
        public static bool Explored(MapPoint at)
        {
            var minimap = Minimap.instance;
            return minimap == null || IsExploredAt == null || IsExploredAt(minimap, Position(at));
        }

        private static Vector3 Position(MapPoint p) => new Vector3(p.X, p.Y, p.Z);

        private static Vector2 ToMap(Minimap minimap, MapPoint p)
        {
            WorldToMapPoint(minimap, Position(p), out var mx, out var my);
            return new Vector2(mx, my);
        }

        /// <summary>
        /// With no local player, the marker goes to (0.5, 0.5) with no rotation.
        /// </summary>
        private static Vector2 PlayerMapPoint(Minimap minimap, out float rotation)
        {
            rotation = 0f;
            var player = Player.m_localPlayer;
            if (player == null)
                return new Vector2(0.5f, 0.5f);
            rotation = -player.transform.rotation.eulerAngles.y;
            WorldToMapPoint(minimap, player.transform.position, out var mx, out var my);
            return new Vector2(mx, my);
        }

        private const float LargeMapPixels = 200f;

        /// <summary>
        /// Every portal pin uses the icon of the wooden portal piece; the result is null when the
        /// scene, prefab or piece is missing.
        /// </summary>
        private static Sprite PortalIcon()
        {
            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(PortalPrefab) : null;
            return prefab != null ? prefab.GetComponent<Piece>()?.m_icon : null;
        }
    }
}
