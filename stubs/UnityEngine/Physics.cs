// Stand-in for the Unity engine's Collider and Rigidbody (UnityEngine): only the members this plug-in calls.
// No simulation: a body moves its own Transform.
namespace UnityEngine;

public class Collider : Component
{
    public bool enabled { get; set; } = true;

    // No shapes are kept: the collider is a point at its Transform.
    public Vector3 ClosestPoint(Vector3 position) => transform.position;
}

public class Rigidbody : Component
{
    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public Quaternion rotation
    {
        get => transform.rotation;
        set => transform.rotation = value;
    }

    public bool isKinematic { get; set; }

    public Vector3 linearVelocity { get; set; }

    public Vector3 angularVelocity { get; set; }
}
