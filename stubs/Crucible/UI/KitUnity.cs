// Stand-in for the Crucible UI kit's value types and Unity conversions (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible.UI
{
    /// <summary>A point in the kit's own terms, compared by value.</summary>
    public readonly record struct KitVector(float X, float Y);

    /// <summary>A colour in the kit's own terms.</summary>
    public readonly record struct KitColour(float R, float G, float B, float A);

    public static class KitPalette
    {
        /// <summary>The warm light of a selected tab's text.</summary>
        public static KitColour TabLitText { get; } = new KitColour(1f, 0.84f, 0.55f, 1f);
    }

    public static class KitUnity
    {
        public static KitVector Vector(Vector2 value) => new KitVector(value.x, value.y);

        public static Color Colour(KitColour colour) => new Color(colour.R, colour.G, colour.B, colour.A);

        /// <summary>Places a rectangle by its top-left corner, measured from the parent's top-left.</summary>
        internal static void Place(RectTransform rect, Vector2 at, Vector2 size)
        {
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = at;
            rect.sizeDelta = size;
        }
    }
}
