using System;
using System.Linq;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Picker;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Routing;
using ZalraRia.Threshold.Runtime.Map;
using ZalraRia.Threshold.Runtime.Portals;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.Travel
{
    /// <summary>
    /// Routes portal walk-ins through <see cref="RouteTable"/>: an OpenPicker route opens the destination
    /// window, everything else defers to the game. The chosen trip is carried out here.
    /// </summary>
    public static class ThresholdTravel
    {
        private static readonly AccessTools.FieldRef<TeleportWorld, ZNetView> View =
            AccessTools.FieldRefAccess<TeleportWorld, ZNetView>("m_nview");

        /// <summary>
        /// Stable hashes name the ZDO fields, so they must match whatever writes them.
        /// </summary>
        private static readonly int ModeHash = PortalFields.ModeKey.GetStableHashCode();
        private static readonly int OwnerHash = PortalFields.OwnerKey.GetStableHashCode();
        private static readonly int HubHash = PortalFields.HubKey.GetStableHashCode();

        private static readonly DeferredOpen<TeleportWorld> walkIn = new();
        private static bool vanillaJump;

        //the mode a walk-in started under; if it changes before the window opens, the pending
        //session is closed instead
        private static TeleportMode sessionMode;

        /// <summary>
        /// Opens the destination window for a source portal; returns whether a window opened.
        /// </summary>
        public static Func<TeleportWorld, bool> Host { get; set; }

        /// <summary>Whether this machine may host a session: a dedicated server has no window to open.</summary>
        public static Func<bool> CanHost { get; set; }

        public static Action CloseHost { get; set; }

        public static TeleportWorld Source { get; private set; }

        /// <summary>
        /// A portal whose view is gone or invalid has no ZDO, so a destroyed source ends the
        /// session without EndSession.
        /// </summary>
        public static bool InSession => Source != null && SourceZdo(Source) != null;

        /// <summary>Installs the portal hooks, the arrival hooks and the cart hooks.</summary>
        public static void Patch(Harmony harmony)
        {
            harmony.Patch(AccessTools.Method(typeof(TeleportWorld), "Teleport", new[] { typeof(Player) }),
                prefix: new HarmonyMethod(typeof(ThresholdTravel), nameof(BeforeTeleport)));

            // One postfix serves both target checks, so a routed portal looks linked even without
            // a game link.
            var looksOpen = new HarmonyMethod(typeof(ThresholdTravel), nameof(LooksOpen));
            harmony.Patch(AccessTools.Method(typeof(TeleportWorld), "HaveTarget"), postfix: looksOpen);
            harmony.Patch(AccessTools.Method(typeof(TeleportWorld), "TargetFound"), postfix: looksOpen);
            ThresholdArrival.Patch(harmony);
            ThresholdCarts.Patch(harmony);
        }

        private static bool BeforeTeleport(TeleportWorld __instance, Player player)
        {
            try
            {
                // The game's own jump from OpenPending re-enters this prefix, and vanillaJump lets
                // it through. Only the local player is routed, and never while already
                // teleporting.
                if (vanillaJump || player == null || player != Player.m_localPlayer || player.IsTeleporting())
                    return true;
                if (!ThresholdModules.PortalRoutingActive())
                    return true;

                var entry = EntryOf(__instance);
                if (entry == null)
                    return true;
                if (!PortalModeRules.CanEnter(ThresholdModules.Mode, entry))
                {
                    player.Message(MessageHud.MessageType.Center, ThresholdText.Text("picker_unnamed"));
                    return false;
                }

                var route = RouteTable.Decide(Facts(PortalAction.Enter, entry, null));
                if (route.Kind != RouteKind.OpenPicker) return true;

                //a session already running for this portal is left alone
                if (Source == __instance && InSession) return false;
                // With no host there is no window: any mode other than tagged falls back to the
                // game's jump.
                if (Host == null || CanHost?.Invoke() == false)
                    return ThresholdModules.Mode != TeleportMode.TargetTeleport; //a headless tagged portal stays sealed
                // Recorded so OpenPending can tell that the mode changed between the walk-in and
                // the window opening.
                sessionMode = ThresholdModules.Mode;
                Source = __instance;
                ThresholdPortals.RefreshNow();
                // The window is not opened inside the Teleport prefix. Returning false keeps the
                // game from jumping meanwhile.
                walkIn.Request(__instance);
                //the window opens later, from OpenPending
                return false;
            }
            catch (Exception e)
            {
                // Clearing Source leaves no half-started session behind, and returning true lets
                // the game's jump run.
                Plugin.Log?.Error("Threshold: walk-in failed, the game's portal runs: " + e);
                Source = null;
                return true;
            }
        }

        /// <summary>
        /// Opens the window a walk-in requested. When no window opens, the game's own jump runs
        /// unless the portal is in tagged mode.
        /// </summary>
        public static void OpenPending()
        {
            //the mode changed since the walk-in: close the pending session instead of opening it
            if (Source != null && sessionMode != ThresholdModules.Mode)
            {
                walkIn.Clear();
                Source = null;
                CloseHost?.Invoke();
                return;
            }
            var source = walkIn.Take();
            // The session ended or moved to another portal after the request, so this stale
            // request is dropped.
            if (source == null || Source != source)
                return;
            var player = Player.m_localPlayer;
            var opened = false;
            try
            {
                opened = player != null && Host != null && Host(source);
            }
            catch (Exception e)
            {
                Plugin.Log?.Error("Threshold: walk-in failed, the game's portal runs: " + e);
            }
            if (opened) return;

            // Cleared before the game's jump so InSession is false while it runs.
            Source = null;
            if (player == null || source == null || ThresholdModules.Mode == TeleportMode.TargetTeleport) return;
            //no window: run the game's own jump, which keeps the teleport animation, and the
            //arrival hook settles the carts
            vanillaJump = true;
            try { source.Teleport(player); }
            finally { vanillaJump = false; }
        }

        /// <summary>
        /// A routed portal always reports a target; in tagged mode only a tagged portal does.
        /// </summary>
        private static void LooksOpen(TeleportWorld __instance, ref bool __result)
        {
            // An invalid view or inactive routing leaves the game's own answer untouched.
            if (__instance == null || !ThresholdModules.PortalRoutingActive() || SourceZdo(__instance) == null)
                return;
            __result = ThresholdModules.Mode != TeleportMode.TargetTeleport || (EntryOf(__instance)?.IsTagged == true);
        }

        /// <summary>Called when the destination window closes, whatever the outcome.</summary>
        public static void EndSession()
        {
            Source = null;
        }

        /// <summary>The source portal as map data, or null when there is no source.</summary>
        public static PortalEntry SourceEntry => Source == null ? null : EntryOf(Source);

        /// <summary>The hub this portal returns to, or null when the portal has none.</summary>
        public static PortalEntry ReturnHub()
        {
            var entry = SourceEntry;
            if (entry == null || !ThresholdModules.PortalRoutingActive()) return null;
            var route = RouteTable.Decide(Facts(PortalAction.ReturnToHub, entry, null));
            return route.Kind == RouteKind.TravelToHub ? route.Target : null;
        }

        /// <summary>The window picked a destination: travel there from the source portal.</summary>
        public static bool TravelTo(PortalEntry destination)
        {
            var source = SourceEntry;
            if (source == null || destination == null) return false;
            //a stale pick resolves to the destination's current identity
            destination = TravelRules.CurrentTarget(destination, ThresholdPortals.Current);
            // The mode may have changed while the window was open, so entry is checked again at
            // pick time.
            if (destination == null || !PortalModeRules.CanEnter(ThresholdModules.Mode, source)) return false;
            if (ThresholdModules.Mode == TeleportMode.TargetTeleport && !destination.IsTagged) return false;
            return Go(RouteTable.Decide(Facts(PortalAction.Pick, source, destination)));
        }

        /// <summary>The window's hub button: travel to the source portal's hub.</summary>
        public static bool ReturnToHub()
        {
            var source = SourceEntry;
            if (source == null) return false;
            return Go(RouteTable.Decide(Facts(PortalAction.ReturnToHub, source, null)));
        }

        private static bool Go(Route route)
        {
            var player = Player.m_localPlayer;
            var source = Source;
            var settings = Plugin.Settings;
            // Every refusal in Go returns false with Source still set, so the window's session
            // stays open for another pick.
            if (player == null || source == null || settings == null || !ThresholdModules.PortalRoutingActive())
                return false;

            //a source that can no longer be entered cannot carry anyone
            var sourceEntry = EntryOf(source);
            if (sourceEntry == null || !PortalModeRules.CanEnter(ThresholdModules.Mode, sourceEntry)) return false;

            var inventory = player.GetInventory();
            var zoneSystem = ZoneSystem.instance;
            //world restrictions are read at departure, not when the window opened
            var noPortals = zoneSystem != null && zoneSystem.GetGlobalKey(GlobalKeys.NoPortals);
            var bossBlocked = zoneSystem != null && TravelRules.BossBlocked(
                zoneSystem.GetGlobalKey(GlobalKeys.NoBossPortals),
                RandEventSystem.instance != null && RandEventSystem.instance.GetBossEvent() != null,
                zoneSystem.GetGlobalKey(GlobalKeys.activeBosses, out var activeBosses) ? activeBosses : 0f);
            var ignore = settings.IgnoreTeleportRestrictions;
            var fuelOn = settings.Get(ThresholdSettings.Fuel.FuelEnabled);
            var fuelPrefab = settings.Get(ThresholdSettings.Fuel.FuelItem);
            var fuelName = FuelName(fuelPrefab);
            // Fuel is counted only when it is enabled and the item resolves to a name, otherwise
            // 0.
            var fuelAvailable = fuelOn && fuelName.Length > 0 ? inventory.CountItems(fuelName) : 0;

            var plan = TravelRules.Decide(new TravelFacts(route, noPortals, bossBlocked, !inventory.IsTeleportable(true),
                Teleportable(inventory, settings), source.m_allowAllItems, ignore, fuelOn,
                settings.Get(ThresholdSettings.Fuel.FuelAmount), fuelAvailable,
                settings.Get(ThresholdSettings.General.OreTransport)));
            if (!plan.Go)
            {
                // If the fuel item has no known name, the refusal shows the prefab name instead.
                Refuse(player, plan, fuelName.Length > 0 ? fuelName : fuelPrefab);
                return false;
            }
            var destination = plan.Target;
            //the destination may have changed since the list was read
            if (ThresholdModules.Mode == TeleportMode.TargetTeleport && !destination.IsTagged) return false;

            // The exit sits at the destination's position and yaw, offset by the source portal's
            // exit distance.
            var exit = TravelRules.ExitPoint(destination.Position, destination.Yaw, source.m_exitDistance);

            //the pulled cart is decided before anything moves; a refused cart stops the trip
            var cart = ThresholdCarts.Pulled(player);
            var cartOutcome = ThresholdCarts.Decide(cart, settings, source.m_allowAllItems,
                destination.AllowsAllItems, load =>
                    Teleportable(load, settings));
            if (cartOutcome == CartOutcome.Refuse)
            {
                player.Message(MessageHud.MessageType.Center, ThresholdCarts.Message(cartOutcome));
                return false;
            }

            // Tames are chosen while the player still stands at the source.
            var pets = ThresholdTames.Choose(player, settings);

            // When the game refuses the teleport, no fuel is taken and no tames or cart follow.
            if (!player.TeleportTo(new Vector3(exit.X, exit.Y, exit.Z),
                    Quaternion.Euler(0f, destination.Yaw, 0f), true))
                return false;

            // Follow-ups start only after the game accepted the teleport.
            ThresholdJumps.Started(player);
            ThresholdArrival.Begin(player);
            ThresholdTames.Begin(pets, exit, destination.Yaw);
            if (cartOutcome == CartOutcome.Bring)
                ThresholdCarts.Begin(cart, exit, destination.Yaw);
            else if (cartOutcome == CartOutcome.StayBusy)
                player.Message(MessageHud.MessageType.Center, ThresholdCarts.Message(cartOutcome));

            // Fuel is removed last, so only a trip that actually started spends it.
            if (plan.Fuel.Outcome == FuelOutcome.Consume)
                inventory.RemoveItem(fuelName, plan.Fuel.Amount);

            Game.instance?.IncrementPlayerStat(PlayerStatType.PortalsUsed);
            Plugin.Log?.Verbose("Threshold: trip to " + destination);
            // Source is cleared before CloseHost, so a close callback sees no session.
            Source = null;
            CloseHost?.Invoke();
            return true;
        }

        //with the extras module on, listed items that the game would block may cross
        private static bool Teleportable(Inventory inventory, ThresholdConfig settings)
        {
            // If the game already allows the inventory, or the extras setting is off, its answer
            // stands unchanged.
            var vanilla = inventory.IsTeleportable(false);
            if (vanilla || !ThresholdModules.ExtrasActive() ||
                !settings.Get(ThresholdSettings.Cheats.TeleportListedItems))
                return vanilla;
            // Each blocked item is named by its drop prefab when it has one, otherwise by its
            // shared name. Distinct is applied only for the log.
            var restricted = inventory.GetAllItems().Where(i => i != null && !i.m_shared.m_teleportable).Select(i =>
                i.m_dropPrefab != null ? i.m_dropPrefab.name : i.m_shared.m_name).ToList();
            var listed = settings.Get(ThresholdSettings.Cheats.ListedItems);
            var allowed = CarryRules.Teleportable(false, restricted,
                true, listed);
            Plugin.Log?.Debug("Threshold listed items: " + (allowed
                ? $"carry allowed for {string.Join(", ", restricted.Distinct())}"
                : $"still blocked by {string.Join(", ", CarryRules.Unlisted(restricted, listed))}"));
            return allowed;
        }

        private static void Refuse(Player player, TravelPlan plan, string fuelName)
        {
            var key = TravelRules.TextKey(plan.Refusal);
            if (key.Length == 0) return;
            // A key that starts with "$" is shown as is, and only the fuel refusal fills in an
            // amount and a name.
            var text = key.StartsWith("$", StringComparison.Ordinal) ? key :
                plan.Refusal == TravelRefusal.Fuel
                    ? ThresholdText.Format(key, plan.Fuel.Amount, global::Localization.instance != null
                        ? global::Localization.instance.Localize(fuelName) : fuelName)
                    : ThresholdText.Text(key);
            player.Message(MessageHud.MessageType.Center, text);
        }

        private static string FuelName(string prefab)
        {
            var item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = item != null ? item.GetComponent<ItemDrop>() : null;
            // An unknown prefab gives an empty name, which turns fuel counting off in Go.
            return drop != null ? drop.m_itemData.m_shared.m_name : "";
        }

        private static RouteFacts Facts(PortalAction action, PortalEntry portal, PortalEntry destination)
        {
            var settings = Plugin.Settings;
            var player = Player.m_localPlayer;
            // With no local player the viewer id is 0.
            var viewer = new AccessViewer(player != null ? player.GetPlayerID() : 0L,
                ZNet.instance != null && ZNet.instance.LocalPlayerIsAdminOrHost());
            // The link flag comes from the given portal's own ZDO: on a walk-in it is not yet the
            // Source.
            var zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(new ZDOID(portal.Id.User, portal.Id.Id)) : null;
            return new RouteFacts(action, ThresholdModules.PortalRoutingActive(), portal,
                zdo != null && zdo.GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal) != ZDOID.None,
                settings.Get(ThresholdSettings.Hubs.ReturnToHub), destination, ThresholdPortals.Current,
                viewer, settings.Get(ThresholdSettings.Access.AccessModesEnabled), ThresholdHomeHub.Load());
        }

        public static PortalEntry EntryOf(TeleportWorld portal)
        {
            var zdo = SourceZdo(portal);
            if (zdo == null) return null;
            var position = zdo.GetPosition();
            var point = new MapPoint(position.x, position.y, position.z);
            // A non-finite position yields no entry, and walk-ins on that portal then go to the
            // game.
            if (!point.IsFinite) return null;

            var prefab = Utils.GetPrefabName(portal.gameObject);
            //stable world-id identity
            var id = new PortalId(zdo.m_uid.UserID, zdo.m_uid.ID);
            return new PortalEntry(id, string.IsNullOrEmpty(prefab) ? "portal" : prefab,
                zdo.GetString(ZDOVars.s_tag, ""), point, PortalFields.Mode(zdo.GetInt(ModeHash, PortalFields.NoMode)),
                zdo.GetLong(OwnerHash), zdo.GetString(HubHash, ""), portal.m_allowAllItems,
                zdo.GetRotation().eulerAngles.y);
        }

        private static ZDO SourceZdo(TeleportWorld portal)
        {
            if (portal == null) return null;
            var view = View(portal);
            return view != null && view.IsValid() ? view.GetZDO() : null;
        }

        /// <summary>
        /// vanillaJump is cleared too, so a jump interrupted by a reset cannot leave the prefix
        /// bypassed.
        /// </summary>
        public static void Reset()
        {
            walkIn.Clear();
            vanillaJump = false;
            Source = null;
            ThresholdTames.Reset();
            ThresholdArrival.Reset();
            ThresholdCarts.Reset();
        }
    }
}
