// Stand-in for the Crucible UI kit's dialogs (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System;
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible.UI
{
    public static class KitDialogs
    {
        public const string InputId = "crucible.dialog.input";

        /// <summary>
        /// Asks for one line of text in a modal window: OK hands the text to onSubmit, Cancel
        /// drops it. Null when the product is inactive, the UI is off or another input dialog is up.
        /// </summary>
        public static KitWindow Input(ProductRegistration registration, string title, string prompt, string initial,
            Action<string> onSubmit)
        {
            if (registration == null || !registration.IsActive || !CrucibleUiPlugin.Active)
                return null;
            KitWindow window = KitWindow.Create(InputId, new Vector2(420f, 200f), title ?? "", false, true);
            if (window == null)
                return null;
            RectTransform panel = window.Panel;
            KitUnity.Place(KitCanvas.Text(panel, "Prompt", prompt, 16f, Color.white, TMPro.TextAlignmentOptions.Left).rectTransform,
                new Vector2(18f, -52f), new Vector2(384f, 28f));
            KitTextField field = KitTextField.Create(panel, "Input", KitFieldMode.Single, new Vector2(18f, -86f),
                new Vector2(384f, 32f), "");
            field.Text = initial;
            KitButton.Create(panel, "OK", "OK", () =>
            {
                string text = field.Text;
                window.Destroy();
                onSubmit?.Invoke(text);
            }, new Vector2(18f, -140f), new Vector2(184f, 40f));
            KitButton.Create(panel, "Cancel", "Cancel", window.Destroy, new Vector2(218f, -140f), new Vector2(184f, 40f));
            window.Open();
            field.Focus();
            return window;
        }
    }
}
