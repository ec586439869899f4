// Stand-in for the Crucible UI kit's input state (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZalraRia.Cyribex.Crucible.UI
{
    /// <summary>Where a shortcut is meant to work.</summary>
    public enum InputContext
    {
        /// <summary>In play, with no modal window up.</summary>
        Gameplay,
        /// <summary>In menus and maps, whatever window is up.</summary>
        Menu,
    }

    public enum PadButton
    {
        A,
        B,
        X,
        Y,
        DpadUp,
        DpadDown,
    }

    public static class GameWindow
    {
        /// <summary>Whether a modal kit window is open.</summary>
        public static bool AnyOpen => KitWindow.All.Any(w => w.IsOpen && w.Modal);
    }

    /// <summary>
    /// The kit's view of the player's input: keys come from the engine's input; pad presses come
    /// from the host, and each counts in the frame it was made and the next, until consumed.
    /// </summary>
    public static class MeadworksInput
    {
        private static readonly Dictionary<PadButton, int> pads = new Dictionary<PadButton, int>();

        /// <summary>Whether the player is on a gamepad; the host sets it, and a pad press sets it.</summary>
        public static bool GamepadActive { get; set; }

        /// <summary>Whether a kit text field has the keyboard.</summary>
        public static bool Typing
        {
            get
            {
                GameObject focused = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
                return focused != null && focused.activeInHierarchy && focused.GetComponent<KitTextField>() != null;
            }
        }

        /// <summary>The shortcut went down this frame, no one is typing, and the context allows it.</summary>
        public static bool Pressed(KeyboardShortcut shortcut, InputContext context)
        {
            if (Typing || (context == InputContext.Gameplay && GameWindow.AnyOpen) || shortcut.MainKey == KeyCode.None)
                return false;
            return Input.GetKeyDown(shortcut.MainKey) && shortcut.Modifiers.All(Input.GetKey);
        }

        /// <summary>The host's pad press.</summary>
        public static void Press(PadButton button)
        {
            GamepadActive = true;
            pads[button] = Time.frameCount;
        }

        public static bool PadDown(PadButton button)
        {
            int frame;
            return pads.TryGetValue(button, out frame) && Time.frameCount - frame <= 1;
        }

        public static void PadConsume(PadButton button) => pads.Remove(button);
    }
}
