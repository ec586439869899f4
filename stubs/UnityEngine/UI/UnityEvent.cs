// Stand-in for the Unity engine's UnityEvent and UnityAction (UnityEngine.Events): only the members this plug-in calls.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public class UnityEvent
{
    private readonly List<UnityAction> listeners = new();

    public void AddListener(UnityAction call) => listeners.Add(call);

    public void Invoke()
    {
        foreach (UnityAction call in listeners.ToArray())
            call();
    }
}
