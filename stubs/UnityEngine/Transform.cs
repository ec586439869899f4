// Stand-in for the Unity engine's Transform (UnityEngine): only the members this plug-in calls.
// Position and rotation are local to the parent; world values are composed through the parents (no scale).
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    private readonly List<Transform> children = new();
    private Transform parentTransform;

    public Vector3 localPosition { get; set; }

    public Quaternion localRotation { get; set; } = Quaternion.identity;

    public Vector3 position
    {
        get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
        set => localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
    }

    public Quaternion rotation
    {
        get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
        set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.rotation = rotation;
        this.position = position;
    }

    public Transform parent
    {
        get => parentTransform;
        set => SetParent(value);
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (parent is not null && parent.IsChildOf(this))
            return; // Unity refuses to make a loop.
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        gameObject.ChangeHierarchy(() =>
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        });
        if (worldPositionStays)
            SetPositionAndRotation(worldPosition, worldRotation);
    }

    public bool IsChildOf(Transform parent)
    {
        for (Transform t = this; t is not null; t = t.parentTransform)
            if (ReferenceEquals(t, parent))
                return true;
        return false;
    }

    // Finds a direct child by name; a path "a/b" descends one name per step.
    public Transform Find(string n)
    {
        Transform at = this;
        foreach (string part in n.Split('/'))
        {
            at = at.children.Find(child => child.name == part);
            if (at is null)
                return null;
        }
        return at;
    }

    public int GetSiblingIndex() => parentTransform is null ? 0 : parentTransform.children.IndexOf(this);

    public void SetAsLastSibling()
    {
        if (parentTransform is null)
            return;
        parentTransform.children.Remove(this);
        parentTransform.children.Add(this);
    }

    // Moves the parent, children and place of another Transform of the same object to this one.
    internal void TakeOver(Transform old)
    {
        localPosition = old.localPosition;
        localRotation = old.localRotation;
        parentTransform = old.parentTransform;
        if (parentTransform is not null)
            parentTransform.children[parentTransform.children.IndexOf(old)] = this;
        foreach (Transform child in old.children)
        {
            child.parentTransform = this;
            children.Add(child);
        }
        old.children.Clear();
        old.parentTransform = null;
    }
}
