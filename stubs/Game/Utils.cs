// Stand-in for the game's Utils (global namespace): only the members this plug-in calls.
using UnityEngine;

public static class Utils
{
    // The prefab an object was made from: its name up to the first '(' (as in "portal_wood(Clone)").
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject != null ? gameObject.name ?? "" : "";
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }

    public static float DistanceSqr(Vector3 v0, Vector3 v1)
    {
        float x = v1.x - v0.x, y = v1.y - v0.y, z = v1.z - v0.z;
        return x * x + y * y + z * z;
    }
}
