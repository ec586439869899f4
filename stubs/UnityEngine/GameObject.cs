// Stand-in for the Unity engine's GameObject (UnityEngine): only the members this plug-in calls.
// Keeps its components (the Transform first), adds required components, and runs the behaviours'
// messages when they are added, activated or destroyed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class GameObject : Object
{
    private readonly List<Component> components = new();
    private bool active = true;

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Attach(new Transform());
        foreach (Type type in components)
            AddComponent(type);
    }

    public GameObject() : this("New Game Object")
    {
    }

    public Transform transform { get; private set; }

    public bool activeSelf => active;

    public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (active == value)
            return;
        ChangeHierarchy(() => active = value);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(need.m_Type0) is null)
                AddComponent(need.m_Type0);
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (!type.IsInstanceOfType(transform))
                Attach((Transform)Activator.CreateInstance(type, true));
            return transform;
        }
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        components.Add(component);
        (component as Behaviour)?.Refresh();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

    public T GetComponentInChildren<T>(bool includeInactive = false) =>
        Walk(includeInactive).SelectMany(go => go.components.OfType<T>()).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        Walk(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();

    // Calls the named message on every behaviour of this object that has it.
    public void SendMessage(string methodName)
    {
        foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            if (!behaviour.Destroyed)
                Messages.Send(behaviour, methodName);
    }

    // This object and its descendants, depth first; inactive ones (and what lies below them) only when asked.
    private IEnumerable<GameObject> Walk(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy)
            yield break;
        yield return this;
        for (int i = 0; i < transform.childCount; i++)
            foreach (var below in transform.GetChild(i).gameObject.Walk(includeInactive))
                yield return below;
    }

    // Applies a change that may switch objects on or off in the hierarchy, then sends OnEnable/OnDisable.
    internal void ChangeHierarchy(Action change)
    {
        change();
        foreach (var below in Walk(true).ToList())
            foreach (var behaviour in below.components.OfType<Behaviour>().ToList())
                behaviour.Refresh();
    }

    // Puts a (new) Transform in place of the current one, keeping its place in the hierarchy.
    private void Attach(Transform next)
    {
        next.gameObject = this;
        if (transform is not null)
        {
            next.TakeOver(transform);
            components[0] = next;
        }
        else
        {
            components.Insert(0, next);
        }
        transform = next;
    }

    internal void Remove(Component component) => components.Remove(component);

    internal override void OnDestroyRequested()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
            Destroy(transform.GetChild(i).gameObject);
        foreach (var component in components.ToList())
            Destroy(component);
        transform.SetParent(null, false);
        transform.MarkDestroyed();
        base.OnDestroyRequested();
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent(Type requiredComponent) : Attribute
{
    public Type m_Type0 = requiredComponent;
}
