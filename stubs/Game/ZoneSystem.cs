// Stand-in for the game's ZoneSystem, its zone coordinate Vector2s and GlobalKeys (global namespace):
// only the members this plug-in calls. The world is cut into square zones that are loaded one a frame
// around the reference position; the ground is flat at m_groundHeight. Global keys are kept by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public const float c_ZoneSize = 64f;

    public static ZoneSystem instance;

    // Zones loaded around the reference position: this many each way.
    public int m_activeArea = 1;
    public float m_groundHeight;
    // The sea's surface, the same everywhere.
    public float m_waterLevel = 30f;

    private readonly HashSet<Vector2s> m_zones = new();
    private readonly Dictionary<GlobalKeys, float> m_globalKeys = new();

    public bool LocationsGenerated { get; private set; }

    public void Awake()
    {
        instance = this;
        // This stand-in world has no locations to place, so they are all in place once the system runs.
        LocationsGenerated = true;
    }

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (ZNet.instance != null)
            CreateLocalZones(ZNet.instance.GetReferencePosition());
    }

    public static Vector2s GetZone(Vector3 point) =>
        new((int)MathF.Floor((point.x + c_ZoneSize / 2f) / c_ZoneSize), (int)MathF.Floor((point.z + c_ZoneSize / 2f) / c_ZoneSize));

    // Loads one missing zone of the active area around the point; false when all of them are loaded.
    public bool CreateLocalZones(Vector3 point)
    {
        foreach (var zone in ActiveArea(point))
            if (m_zones.Add(zone))
                return true;
        return false;
    }

    public bool IsZoneLoaded(Vector2s zoneID) => m_zones.Contains(zoneID);

    // A loaded zone is ready for every kind of object.
    public bool IsZoneReadyForType(Vector2s zoneID, ZDO.ObjectType type) => IsZoneLoaded(zoneID);

    public bool IsActiveAreaLoaded() =>
        ZNet.instance != null && ActiveArea(ZNet.instance.GetReferencePosition()).All(m_zones.Contains);

    // The zones of the active area around a point, its own zone first.
    private IEnumerable<Vector2s> ActiveArea(Vector3 point)
    {
        var centre = GetZone(point);
        yield return centre;
        for (int y = centre.y - m_activeArea; y <= centre.y + m_activeArea; y++)
            for (int x = centre.x - m_activeArea; x <= centre.x + m_activeArea; x++)
                if (x != centre.x || y != centre.y)
                    yield return new Vector2s(x, y);
    }

    // The ground below a point of a loaded zone.
    public bool FindFloor(Vector3 p, out float height)
    {
        height = m_groundHeight;
        return IsZoneLoaded(GetZone(p)) && p.y >= m_groundHeight;
    }

    public float GetGroundHeight(Vector3 p) => m_groundHeight;

    public void SetGlobalKey(GlobalKeys key, float value) => m_globalKeys[key] = value;

    public void RemoveGlobalKey(GlobalKeys key) => m_globalKeys.Remove(key);

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.ContainsKey(key);

    public bool GetGlobalKey(GlobalKeys key, out float value) => m_globalKeys.TryGetValue(key, out value);
}

public readonly struct Vector2s(int x, int y) : IEquatable<Vector2s>
{
    public readonly int x = x;
    public readonly int y = y;

    public bool Equals(Vector2s other) => x == other.x && y == other.y;

    public override bool Equals(object obj) => obj is Vector2s other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(x, y);

    public static bool operator ==(Vector2s a, Vector2s b) => a.Equals(b);

    public static bool operator !=(Vector2s a, Vector2s b) => !a.Equals(b);

    public override string ToString() => $"({x}, {y})";
}

public enum GlobalKeys
{
    NoPortals,
    NoBossPortals,
    activeBosses,
}
