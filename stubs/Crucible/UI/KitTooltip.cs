// Stand-in for the Crucible UI kit's tooltips (ZalraRia.Cyribex.Crucible.UI): only the members this plug-in calls.
using UnityEngine;

namespace ZalraRia.Cyribex.Crucible.UI
{
    /// <summary>The tooltip an object shows on hover, kept on the object itself.</summary>
    public sealed class KitTooltip : MonoBehaviour
    {
        public string Title { get; private set; }
        public string Body { get; private set; }

        public static void Set(GameObject target, string title, string body)
        {
            if (target == null)
                return;
            KitTooltip tip = target.GetComponent<KitTooltip>() ?? target.AddComponent<KitTooltip>();
            tip.Title = title;
            tip.Body = body;
        }
    }
}
