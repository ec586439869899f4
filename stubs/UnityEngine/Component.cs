// Stand-in for the Unity engine's Component (UnityEngine): only the members this plug-in calls.
using System;

namespace UnityEngine;

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject?.transform;

    public override string name
    {
        get => gameObject?.name;
        set { if (gameObject is not null) gameObject.name = value; }
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public Component GetComponent(Type type) => gameObject.GetComponent(type);

    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    public void SendMessage(string methodName) => gameObject.SendMessage(methodName);

    internal override void OnDestroyRequested()
    {
        if (this is Transform)
            return; // Unity refuses to destroy a Transform on its own.
        gameObject?.Remove(this);
        base.OnDestroyRequested();
    }
}
