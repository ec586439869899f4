using System;
using ZalraRia.Threshold.Access;
using ZalraRia.Threshold.Picker;

namespace ZalraRia.Threshold.Map
{
    /// <summary>
    /// An RGBA tint value with no engine type behind it.
    /// </summary>
    /// <remarks>
    /// One seam rather than several places naming one drifting type. The GUI imports this namespace
    /// and converts it to its own colour type only inside its own body.
    /// </remarks>
    public readonly struct PinColour : IEquatable<PinColour>
    {
        /// <summary>A tint from its four components.</summary>
        public PinColour(float r, float g, float b, float a = 1f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Red, zero to one.</summary>
        public float R { get; }

        /// <summary>Green, zero to one.</summary>
        public float G { get; }

        /// <summary>Blue, zero to one.</summary>
        public float B { get; }

        /// <summary>Alpha, zero to one.</summary>
        public float A { get; }

        /// <summary>This tint at another alpha, which is what the here-ring's translucency is made of.</summary>
        public PinColour WithAlpha(float alpha) => new(R, G, B, alpha);

        /// <inheritdoc />
        public bool Equals(PinColour other) => R.Equals(other.R) && G.Equals(other.G) && B.Equals(other.B) && A.Equals(other.A);

        /// <inheritdoc />
        public override bool Equals(object? obj) => obj is PinColour colour && Equals(colour);

        /// <inheritdoc />
        public override int GetHashCode() => (R, G, B, A).GetHashCode();

        /// <inheritdoc />
        public override string ToString() => "(" + R + ", " + G + ", " + B + ", " + A + ")";

        /// <summary>Opaque white, which is what the player marker keeps.</summary>
        public static PinColour White { get; } = new(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// The window's own colour each kind of destination is told apart by, in the list and on its map
    /// alike.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A pin is tinted by the access world it answers, and a list header by its category, so a pin
    /// and the heading its row sits under read the same.
    /// </para>
    /// <para>
    /// There is no separate section colour. The position in the list carries that.
    /// </para>
    /// </remarks>
    public static class MapPinColours
    {
        /// <summary>A public stone, drawn violet.</summary>
        public static PinColour Public { get; } = new(0.95f, 0.45f, 0.95f);

        /// <summary>A private stone, drawn blue.</summary>
        public static PinColour Private { get; } = new(0.45f, 0.65f, 1.00f);

        /// <summary>An admin stone, drawn orange.</summary>
        public static PinColour Admin { get; } = new(1.00f, 0.55f, 0.20f);

        /// <summary>
        /// A stone that accepts every item, drawn grey.
        /// </summary>
        public static PinColour Stone { get; } = new(0.72f, 0.72f, 0.72f);

        /// <summary>
        /// The stone a return would arrive at.
        /// <para>
        /// The window adds this pin so the route can be seen rather than inferred from being here
        /// again.
        /// </para>
        /// </summary>
        public static PinColour ReturnHub { get; } = new(1.00f, 0.85f, 0.40f);

        /// <summary>The access colour for a mode.</summary>
        public static PinColour Of(AccessMode mode) => mode switch
        {
            AccessMode.Private => Private,
            AccessMode.Admin => Admin,
            _ => Public,
        };

        /// <summary>The pin's tint alone, with no translucency applied.</summary>
        public static PinColour Tint(MapPinSpec pin)
        {
            if (pin == null) throw new ArgumentNullException(nameof(pin));
            // The all-items highlight replaces the access tint rather than mixing with it.
            return pin.IsStone ? Stone : Of(pin.Mode);
        }

        /// <summary>The tint a list header's own text is drawn in, or null for a category that has none.</summary>
        public static PinColour? Header(PickerCategory category) => category switch
        {
            PickerCategory.Public => Public,
            PickerCategory.Private => Private,
            PickerCategory.Admin => Admin,
            PickerCategory.Stone => Stone,
            _ => null,
        };

        /// <summary>
        /// The colour a pin is drawn in: its access tint at full strength, the current location at
        /// translucency so a shared pin underneath it can still be read, the player marker as
        /// white, and a return's arrival stone as its own.
        /// </summary>
        public static PinColour ForPin(MapPinSpec pin, bool returnHub)
        {
            if (pin == null) throw new ArgumentNullException(nameof(pin));
            // The player marker is tested first, so it stays white even when returnHub is passed
            // true.
            if (pin.Kind == MapPinKind.Player) return PinColour.White;
            // The return stone's colour wins over both the access tint and the here translucency.
            if (returnHub) return ReturnHub;
            var tint = Tint(pin);
            // Only the here marker is translucent: for example a public here pin draws at alpha
            // 0.6.
            return pin.Kind == MapPinKind.Here ? tint.WithAlpha(HereAlpha) : tint;
        }

        /// <summary>The current location's translucency over a shared pin.</summary>
        public const float HereAlpha = 0.6f;
    }
}
