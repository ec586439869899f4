// Stand-in for the Crucible UI kit's notices (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using System.Collections.Generic;
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible.UI
{
    public enum KitNoticeKind
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>One notice: its text and how it is shown; ReplaceSame drops an earlier notice with the same text.</summary>
    public sealed record KitNotice(string Text, KitNoticeKind Kind, string Title, int Seconds, Sprite Icon,
        bool Dismissable, bool Sticky, bool ReplaceSame);

    public static class KitNotices
    {
        private static readonly List<KitNotice> shown = new List<KitNotice>();

        /// <summary>The notices shown since the UI started, oldest first.</summary>
        public static IReadOnlyList<KitNotice> Shown => shown;

        /// <summary>Shows a product's notice while the product is active and the UI runs.</summary>
        public static bool Show(ProductRegistration registration, KitNotice notice)
        {
            if (registration == null || !registration.IsActive || !CrucibleUiPlugin.Active || notice == null)
                return false;
            if (notice.ReplaceSame)
                shown.RemoveAll(n => n.Text == notice.Text);
            shown.Add(notice);
            return true;
        }

        internal static void Clear() => shown.Clear();
    }
}
