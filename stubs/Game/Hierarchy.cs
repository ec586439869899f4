// Stand-in helper for the game's lookups up the scene hierarchy (the engine's GetComponentInParent, as the
// game's components use it to find the object they belong to).
using UnityEngine;

internal static class Hierarchy
{
    // The first T on this object or one of its parents.
    public static T InParents<T>(Component from) where T : class
    {
        for (var at = from != null ? from.transform : null; at != null; at = at.parent)
        {
            var found = at.GetComponent<T>();
            if (found != null)
                return found;
        }
        return null;
    }
}
