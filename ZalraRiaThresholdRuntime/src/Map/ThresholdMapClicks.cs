/*
 * Turns left and right clicks on portal icons in the picker map into actions decided by the shared
 * picker rules. ThresholdMapPinClick sits on each icon and forwards its portal to OnIcon, which
 * feeds the rules whether the picker window is open, which button was used, whether this is a
 * repeat click on the same portal, and whether a game pin lies under the pointer. A held portal is
 * released later by Tick, which must keep running while the picker is open and travels only if
 * that portal is still among the session pins.
 */
using System;
using System.Linq;
using ZalraRia.Threshold.Portals;
using ZalraRia.Threshold.Runtime.Travel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZalraRia.Threshold.Runtime.Map
{
    /// <summary>
    /// Routes pin clicks to picker rules.
    /// </summary>
    public sealed class ThresholdMapPinClick : MonoBehaviour, IPointerClickHandler
    {
        public PortalEntry Target;

        public void OnPointerClick(PointerEventData data)
        {
            // Icons without a portal and clicks with any other button do nothing.
            if (Target == null)
                return;
            if (data.button == PointerEventData.InputButton.Left)
                ThresholdMapClicks.OnIcon(Target, rightButton: false);
            else if (data.button == PointerEventData.InputButton.Right)
                ThresholdMapClicks.OnIcon(Target, rightButton: true);
        }
    }

    public static class ThresholdMapClicks
    {
        private static readonly Threshold.Picker.HeldClick<PortalEntry> held = new Threshold.Picker.HeldClick<PortalEntry>();

        public static void OnIcon(PortalEntry target, bool rightButton)
        {
            var minimap = Minimap.instance;
            var now = UnityEngine.Time.unscaledTime;
            // Repeat clicks are matched by portal Id, so two entries for one portal count as the
            // same target.
            var secondClick = held.IsSecondClick(target, now, Same);
            switch (Threshold.Picker.PickerMapClicks.OnIcon(
                ThresholdPickerWindow.IsOpen, rightButton, secondClick,
                minimap != null && PinUnderPointer(minimap)))
            {
                case Threshold.Picker.IconClickAction.None:
                    break;
                case Threshold.Picker.IconClickAction.HoldTravel:
                    held.Hold(target, now);
                    break;
                case Threshold.Picker.IconClickAction.PlacePin:
                    // Pin edits drop any pending travel hold before touching the game's pins.
                    held.Drop();
                    minimap.OnMapDblClick();
                    break;
                case Threshold.Picker.IconClickAction.RemovePin:
                    held.Drop();
                    minimap.RemovePinUnderPointer();
                    break;
            }
        }

        /// <summary>
        /// Resolved from the picker's session pins, not the game pin list: a hold whose
        /// portal is no longer among them finds nothing and drops.
        /// </summary>
        public static void Tick()
        {
            // A closed picker drops any hold, so it cannot fire once the window reopens.
            if (!ThresholdPickerWindow.IsOpen)
            {
                held.Drop();
                return;
            }
            var target = held.TakeDue(UnityEngine.Time.unscaledTime);
            if (target == null)
                return;
            if (ThresholdPickerWindow.SessionPins.Any(p =>
                p.Portal != null && p.Portal.Id.Equals(target.Id)))
                ThresholdTravel.TravelTo(target);
        }

        public static void Drop() => held.Drop();

        private static bool PinUnderPointer(Minimap minimap)
        {
            // A game pin counts as under the pointer if one lies within the minimap's interaction
            // radius of the pointer's world position.
            var world = minimap.ScreenToWorldPoint(ZInput.pointerPosition);
            return minimap.GetClosestPin(world, minimap.PinInteractRadius) != null;
        }

        private static bool Same(PortalEntry a, PortalEntry b) => a.Id.Equals(b.Id);
    }
}
