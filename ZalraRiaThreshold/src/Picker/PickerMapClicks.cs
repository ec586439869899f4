using System;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Picker
{
    /// <summary>What one click on a map icon comes to, for an open picker's map.</summary>
    public enum IconClickAction
    {
        /// <summary>Not the picker's business: the window closed, or the click was never on an icon.</summary>
        None,

        /// <summary>A first click: hold it until a second click confirms it.</summary>
        HoldTravel,

        /// <summary>A confirmed second click on a portal icon.</summary>
        PlacePin,

        /// <summary>A secondary-button click: remove the pin under the pointer.</summary>
        RemovePin,
    }

    /// <summary>
    /// The routing rules behind an open picker's map.
    /// <para>
    /// Decisions only and no engine types, kept apart from the patches that act on them so they can
    /// be proven without running a level.
    /// </para>
    /// </summary>
    /// <remarks>
    /// <para>
    /// A left click is held as a first click and only a second click on the same icon confirms it,
    /// because a single click cannot say which of two overlapping areas it was aimed at.
    /// </para>
    /// <para>
    /// A right click takes no travel state at all: it removes the pin under the pointer, and only when
    /// there is one.
    /// </para>
    /// </remarks>
    public static class PickerMapClicks
    {
        /// <summary>
        /// How soon a second click on one icon still counts as a deliberate choice rather than a fresh
        /// first click, in seconds.
        /// </summary>
        public const float DoubleClickSeconds = 0.3f;

        /// <summary>The native map left-click handler the plug-in extends.</summary>
        public const string LeftClick = "OnMapLeftClick";

        /// <summary>The native map right-click handler the plug-in extends.</summary>
        public const string RightClick = "OnMapRightClick";

        /// <summary>The native double-click handler.</summary>
        public const string DoubleClick = "OnMapDblClick";

        /// <summary>The native remove-pin handler.</summary>
        public const string RemovePinUnderPointer = "RemovePinUnderPointer";

        /// <summary>The map handlers the plug-in patches.</summary>
        public static readonly string[] PatchedHandlers =
        {
            LeftClick, RightClick, DoubleClick, RemovePinUnderPointer,
        };

        /// <summary>Whether <paramref name="handler"/> runs natively; with the picker open only the double-click and remove-pin handlers do.</summary>
        public static bool NativeRuns(string handler, bool pickerOpen) => !pickerOpen || handler == DoubleClick || handler == RemovePinUnderPointer;

        /// <summary>What a click on an icon comes to while the picker is open.</summary>
        /// <remarks>
        /// <paramref name="pinUnderPointer"/> is what the game's map says about a pin under the
        /// pointer, which a right click needs before it removes anything.
        /// </remarks>
        public static IconClickAction OnIcon(bool pickerOpen, bool rightButton, bool secondClick, bool pinUnderPointer)
        {
            // With the picker closed, every click is left to the game.
            if (!pickerOpen) return IconClickAction.None;
            // A right click never touches the held travel state, and does nothing without a pin
            // under the pointer.
            if (rightButton) return pinUnderPointer ? IconClickAction.RemovePin : IconClickAction.None;
            // Any left click on an icon is either the confirming second click or a new hold.
            return secondClick ? IconClickAction.PlacePin : IconClickAction.HoldTravel;
        }

        /// <summary>
        /// The position a map click is routed with, which while a picker is open is the source portal's
        /// own and not the player's.
        /// </summary>
        /// <remarks>
        /// With no picker or no source portal it is the player's own position, which is what the game's
        /// event receives unchanged.
        /// </remarks>
        public static MapPoint? HereAt(bool pickerOpen, PortalEntry? source, MapPoint? player) => pickerOpen && source != null ? source.Position : player;
    }

    /// <summary>
    /// Which of an open picker's map icons a click means, holding a first click until a second one
    /// confirms it or its time runs out.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Generic over the key so the GUI side holds whatever identifies an icon there, and no engine
    /// type has to reach Core for the rule to be testable.
    /// </para>
    /// </remarks>
    public sealed class HeldClick<T> where T : class
    {
        private T? held;
        private float due;

        /// <summary>What is held, or null when nothing is.</summary>
        public T? Held => held;

        /// <summary>
        /// Whether a click on <paramref name="target"/> now should be taken as the second one on the
        /// held icon: something is held, its time has not run out, and <paramref name="same"/> says
        /// it is the same icon.
        /// </summary>
        public bool IsSecondClick(T target, float now, Func<T, T, bool> same) => held != null && now < due && same(held, target);

        /// <summary>Holds <paramref name="target"/> as a first click, superseding whatever was held.</summary>
        public void Hold(T target, float now)
        {
            // A null target is refused so that held == null keeps meaning nothing is held.
            held = target ?? throw new ArgumentNullException(nameof(target));
            // A new hold replaces the old one and restarts the 0.3 second window from now.
            due = now + PickerMapClicks.DoubleClickSeconds;
        }

        /// <summary>Drops the held click without firing it, for when the window closes.</summary>
        public void Drop() => held = null;

        /// <summary>
        /// Releases the held click once its double-click time has passed, or returns null while it is
        /// still pending or nothing is held.
        /// </summary>
        public T? TakeDue(float now)
        {
            // Nothing is released while still inside the window, so a confirming second click can
            // still arrive.
            if (held == null || now < due) return null;
            var result = held;
            // Cleared on release, so a held click is handed out at most once.
            held = null;
            return result;
        }
    }
}
