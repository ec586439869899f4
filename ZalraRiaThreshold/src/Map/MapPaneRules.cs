using System;
using ZalraRia.Threshold.Config;

namespace ZalraRia.Threshold.Map
{
    /// <summary>
    /// What background the picker's map pane draws, and whether it reads the explored mask.
    /// </summary>
    /// <remarks>
    /// Decided in one place, so the pane's own map and the mask it strips cannot disagree for a frame.
    /// </remarks>
    public static class MapPaneRules
    {
        /// <summary>
        /// The background the pane draws, resolved once from the two settings that can be read at open
        /// and need no per-frame work after that.
        /// </summary>
        /// <remarks>
        /// The game's map always comes with its fog; only the plain background lets fog be chosen.
        /// </remarks>
        public static MapImage Image(bool useGameMap, bool hideUnexplored)
        {
            // hideUnexplored only matters for the plain background; the game map always carries
            // fog whatever it says.
            if (!useGameMap) return hideUnexplored ? MapImage.PlainWithFog : MapImage.Plain;
            return MapImage.GameMapWithFog;
        }

        /// <summary>Whether the resolved background is drawn from the game's own map, as opposed to the plain one.</summary>
        public static bool UsesGameMaterial(MapImage image) => image == MapImage.GameMapWithFog;

        /// <summary>
        /// A pass-through, kept so the mask decision has its one named owner.
        /// </summary>
        public static bool UsesExploredMask(bool onlyExploredPortals) => onlyExploredPortals;

        /// <summary>
        /// The picker's starting zoom, normalised by the one owner of the bounds.
        /// </summary>
        public static float StartZoom(float value) => ThresholdSettings.Map.StartZoom.Normalize(value);
    }
}
