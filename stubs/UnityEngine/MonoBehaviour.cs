// Stand-in for the Unity engine's Behaviour and MonoBehaviour (UnityEngine): only the members this plug-in calls.
// Runs the Awake/OnEnable/OnDisable/OnDestroy messages as the engine does when a component is added,
// enabled, activated or destroyed.
namespace UnityEngine;

public class Behaviour : Component
{
    private bool isEnabled = true;
    private bool awoken;
    private bool live; // OnEnable has run and OnDisable has not

    public bool enabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value)
                return;
            isEnabled = value;
            Refresh();
        }
    }

    public bool isActiveAndEnabled => isEnabled && gameObject is not null && gameObject.activeInHierarchy;

    // Brings the messages up to date with the active and enabled state.
    internal void Refresh()
    {
        if (Destroyed || gameObject is null)
            return;
        if (gameObject.activeInHierarchy && !awoken)
        {
            awoken = true;
            Messages.Send(this, "Awake");
        }
        bool shouldLive = isActiveAndEnabled;
        if (shouldLive == live)
            return;
        live = shouldLive;
        Messages.Send(this, shouldLive ? "OnEnable" : "OnDisable");
    }

    internal override void OnDestroyRequested()
    {
        if (live)
        {
            live = false;
            Messages.Send(this, "OnDisable");
        }
        // As in Unity, the object still exists while its OnDestroy runs.
        if (awoken)
            Messages.Send(this, "OnDestroy");
        base.OnDestroyRequested();
    }
}

public class MonoBehaviour : Behaviour
{
}
