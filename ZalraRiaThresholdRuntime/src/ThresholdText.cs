using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Cyribex.Crucible.UI;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime
{

// The product's player-facing text, in the player's own language.
//
// The shipped translations are embedded in this assembly, one per supported
// language, and registered with Crucible.
public static class ThresholdText
{
    private static CyribexTranslations catalog;

    public static void Initialize(BepInPlugin metadata, ManualLogSource log)
    {
        // Language keys compare case-insensitively; Add throws if Supported holds two names equal
        // under that comparer.
        Dictionary<string, string> defaults = new Dictionary<string, string>(
            System.StringComparer.OrdinalIgnoreCase);
        Assembly assembly = typeof(ThresholdText).Assembly;
        foreach (string language in CyribexLanguages.Supported)
        {
            // A language without a file simply has nothing to register.
            Stream stream = assembly.GetManifestResourceStream(
                "Threshold.localization." + language + ".json");
            if (stream == null)
                continue;
            using (stream)
            using (StreamReader reader = new StreamReader(stream))
                defaults.Add(language, reader.ReadToEnd());
        }
        // Until this assignment the catalog is null, and Text and Format return the key itself.
        catalog = CyribexTranslations.Register(
            metadata, new ProductTranslations("threshold", defaults), null, log);
    }

    // Without a catalog or a text, the key itself is shown.
    public static string Text(string key) { return (catalog == null ? null : catalog.Text(key)) ?? key; }
    public static string Format(string key, params object[] arguments) { return (catalog == null ? null : catalog.Format(key, arguments)) ?? key; }

    /// <summary>
    /// Polled every frame from Plugin.Update, before the started check.
    /// </summary>
    public static void Tick() { if (catalog != null) catalog.Update(); }

    public static void Shutdown()
    {
        if (catalog != null)
            catalog.Dispose();
        // Cleared after disposal so later lookups fall back to the key rather than use a disposed
        // catalog.
        catalog = null;
    }

    // How the shipped text is said: Crucible's notices when its UI is active,
    // otherwise the centre text every Valheim prompt uses, and the log where
    // no UI is allowed.
    public static void Centre(string text, CyribexLog log)
    {
        // Headless is checked first, so no UI is touched on a headless process.
        if (CyribexHeadless.AllowsUi && MessageHud.instance != null)
        {
            ProductRegistration registration = Plugin.Source;
            if (registration != null && registration.IsActive && CrucibleUiPlugin.Active)
            {
                KitNotices.Show(registration, new KitNotice(
                    text, KitNoticeKind.Info, "", 0, null, true, false, true));
                return;
            }

            // Used when this product's registration or Crucible's UI is inactive.
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text, 0, null, false, true);
            return;
        }
        // Headless, or no HUD yet: the text goes only to the log.
        log.Info(text);
    }
}
}
