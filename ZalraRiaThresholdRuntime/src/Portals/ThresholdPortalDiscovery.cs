using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace ZalraRia.Threshold.Runtime.Portals
{
    /// <summary>
    /// Every prefab with a TeleportWorld counts as a portal, modded ones included: the game's
    /// portal prefab set is widened to them, and their objects are moved into the portal list.
    /// </summary>
    public static class ThresholdPortalDiscovery
    {
        private static readonly List<int> found = new List<int>();
        private static List<int> widened;
        private static ZNetScene scannedScene;
        private static ZDOMan sortedFrom;
        private static int sortedCount = -1;
        private static bool enabled;

        public static void Patch(Harmony harmony)
        {
            harmony.Patch(AccessTools.PropertyGetter(typeof(Game), nameof(Game.PortalPrefabHash)),
                postfix: new HarmonyMethod(typeof(ThresholdPortalDiscovery), nameof(Widen)));
        }

        public static void Tick(bool on)
        {
            enabled = on;
            EnsureDiscovered();
        }

        public static void Reset()
        {
            enabled = false;
            found.Clear();
            widened = null;
            scannedScene = null;
            sortedFrom = null;
            sortedCount = -1;
        }

        /// <summary>
        /// Scans the scene's prefabs once per scene, and moves widened objects into the portal
        /// list again whenever the world's objects were loaded or changed in number.
        /// </summary>
        public static void EnsureDiscovered()
        {
            var scene = ZNetScene.instance;
            var zdos = ZDOMan.instance;
            if (!enabled || scene == null || zdos == null)
                return;
            if (scene != scannedScene)
            {
                found.Clear();
                found.AddRange(scene.m_prefabs
                    .Where(p => p != null && p.GetComponentInChildren<TeleportWorld>() != null)
                    .Select(p => p.name.GetStableHashCode()));
                scannedScene = scene;
                widened = null;
                sortedFrom = null;
            }
            if (zdos == sortedFrom && zdos.m_objectsByID.Count == sortedCount)
                return;
            foreach (var zdo in zdos.m_objectsByID.Values.ToList())
                zdos.AddIfPortal(zdo);
            sortedFrom = zdos;
            sortedCount = zdos.m_objectsByID.Count;
        }

        public static bool IsPortalPrefab(int prefabHash) => Game.PortalPrefabHash.Contains(prefabHash);

        private static void Widen(ref List<int> __result)
        {
            // Built once per scan: the getter runs for every object the world creates.
            if (enabled)
                __result = widened ??= __result.Union(found).ToList();
        }
    }
}
