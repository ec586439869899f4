// Stand-in for the game's ZNetScene (global namespace): only the members this plug-in calls.
// Knows the prefabs by name hash, the scene object of each ZDO, and builds the objects of the ZDOs
// near the player whose zone is loaded.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    // Objects built per pass of CreateDestroyObjects.
    public int m_createPerFrame = 10;

    public readonly List<GameObject> m_prefabs = new();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new();
    public readonly List<ZDO> m_tempCurrentObjects = new();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Update() => CreateDestroyObjects();

    public GameObject GetPrefab(int hash) => m_prefabs.Find(prefab => prefab != null && prefab.name.GetStableHashCode() == hash);

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    // Destroys an object for good: its ZDO goes with it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(GameObject go)
    {
        var view = go != null ? go.GetComponent<ZNetView>() : null;
        if (view != null && view.GetZDO() != null && ZDOMan.instance != null)
            ZDOMan.instance.DestroyZDO(view.GetZDO());
        Object.Destroy(go);
    }

    public ZNetView FindInstance(ZDO zdo)
    {
        if (zdo == null || !m_instances.TryGetValue(zdo, out var view))
            return null;
        return view != null ? view : null;
    }

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    internal void RemoveInstance(ZDO zdo)
    {
        if (m_instances.Remove(zdo))
            zdo.Created = false;
    }

    // Whether the zone at the point is loaded and every object around it is built.
    public bool IsAreaReady(Vector3 point)
    {
        var zone = ZoneSystem.GetZone(point);
        if (ZoneSystem.instance == null || !ZoneSystem.instance.IsZoneLoaded(zone) || ZDOMan.instance == null)
            return false;
        var near = new List<ZDO>();
        ZDOMan.instance.FindSectorObjects(zone, new SimulationDistance(1, 0, false), near);
        return near.TrueForAll(zdo => zdo.Created || !ZoneSystem.instance.IsZoneLoaded(zdo.GetSector()));
    }

    // Lists the objects of the active area and builds, nearest first, those not built yet whose zone is ready.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateDestroyObjects()
    {
        m_tempCurrentObjects.Clear();
        if (ZDOMan.instance == null || ZNet.instance == null || ZoneSystem.instance == null)
            return;
        var reference = ZNet.instance.GetReferencePosition();
        ZDOMan.instance.FindSectorObjects(ZoneSystem.GetZone(reference),
            new SimulationDistance(ZoneSystem.instance.m_activeArea, 0, false), m_tempCurrentObjects);
        var waiting = m_tempCurrentObjects.FindAll(zdo => !zdo.Created && ZoneSystem.instance.IsZoneLoaded(zdo.GetSector())
            && ZoneSystem.instance.IsZoneReadyForType(zdo.GetSector(), zdo.Type));
        foreach (var zdo in waiting)
            zdo.m_tempSortValue = Utils.DistanceSqr(reference, zdo.GetPosition());
        waiting.Sort(ZDOCompare);
        for (int i = 0; i < waiting.Count && i < m_createPerFrame; i++)
            CreateObject(waiting[i]);
    }

    // Prioritised objects first, then by the sort value (the squared distance).
    public static int ZDOCompare(ZDO x, ZDO y)
    {
        if (x.Type != y.Type)
            return ((int)y.Type).CompareTo((int)x.Type);
        return x.m_tempSortValue.CompareTo(y.m_tempSortValue);
    }

    // Settings and references to other engine objects are copied; a copy keeps its own lists and records.
    private static bool Copied(System.Type type) =>
        type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type);

    // Builds the scene object of a ZDO from its prefab: a copy of the prefab's own components and settings,
    // woken at the ZDO's place with that ZDO.
    public GameObject CreateObject(ZDO zdo)
    {
        var prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null)
            return null;
        var made = new GameObject(prefab.name);
        made.SetActive(false);
        made.transform.SetPositionAndRotation(zdo.GetPosition(), zdo.GetRotation());
        foreach (var part in prefab.GetComponentsInChildren<Component>(true))
        {
            if (part is Transform || part.gameObject != prefab)
                continue;
            var copy = made.GetComponent(part.GetType()) ?? made.AddComponent(part.GetType());
            for (var type = part.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component) && type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (!field.IsInitOnly && Copied(field.FieldType))
                        field.SetValue(copy, field.GetValue(part));
        }
        ZNetView.m_initZDO = zdo;
        made.SetActive(true);
        ZNetView.m_initZDO = null;
        return made;
    }
}
