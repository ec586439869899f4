// Stand-in for the Unity engine's Material, Texture2D and Sprite (UnityEngine): only the members this plug-in calls.
// Nothing is drawn: a material only keeps the shader values set on it (or copied from its source).
using System.Collections.Generic;

namespace UnityEngine;

public class Material : Object
{
    private readonly Dictionary<string, object> values;

    public Material(Material source)
    {
        values = new Dictionary<string, object>(source.values);
        name = source.name;
    }

    public bool HasProperty(string name) => values.ContainsKey(name);

    public void SetFloat(string name, float value) => values[name] = value;

    public void SetVector(string name, Vector4 value) => values[name] = value;
}

public class Texture2D : Object
{
}

public class Sprite : Object
{
}
