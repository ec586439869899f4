// Stand-in for the Unity engine's Object (UnityEngine): only the members this plug-in calls.
// Keeps Unity's rule that a destroyed object compares equal to null and converts to false.
namespace UnityEngine;

public class Object
{
    private string objectName;
    private bool destroying;

    internal bool Destroyed { get; private set; }

    public virtual string name
    {
        get => objectName;
        set => objectName = value;
    }

    public static void Destroy(Object obj)
    {
        if (obj is null || obj.destroying)
            return;
        obj.destroying = true;
        obj.OnDestroyRequested();
    }

    // Marks the object destroyed; GameObject and Component also tear down what they hold.
    internal virtual void OnDestroyRequested() => MarkDestroyed();

    internal void MarkDestroyed() => Destroyed = true;

    private static bool IsGone(Object obj) => obj is null || obj.Destroyed;

    public static bool operator ==(Object a, Object b)
    {
        bool aGone = IsGone(a), bGone = IsGone(b);
        if (aGone || bGone)
            return aGone && bGone;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object exists) => !IsGone(exists);

    public override bool Equals(object other) => other is Object obj ? this == obj : other is null && Destroyed;

    public override int GetHashCode() => base.GetHashCode();

    public override string ToString() => $"{name} ({GetType().FullName})";
}
