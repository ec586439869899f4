// Stand-in for the game's ZDOMan and SimulationDistance (global namespace): only the members this plug-in calls.
// Holds this session's networked objects by id and keeps the list of those made from portal prefabs.
using System.Collections.Generic;
using UnityEngine;

public class ZDOMan
{
    public static ZDOMan instance;

    private static long s_sessionID;

    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    private readonly List<ZDO> m_portalObjects = new();
    private uint m_nextUid = 1;

    public ZDOMan(long sessionID)
    {
        s_sessionID = sessionID;
        instance = this;
    }

    public static long GetSessionID() => s_sessionID;

    // A new object owned by this session.
    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(s_sessionID, m_nextUid++), position);
        zdo.SetOwner(s_sessionID);
        zdo.SetPrefab(prefabHash);
        m_objectsByID[zdo.m_uid] = zdo;
        AddIfPortal(zdo);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => !id.IsNone() && m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !m_objectsByID.Remove(zdo.m_uid))
            return;
        zdo.m_valid = false;
        m_portalObjects.Remove(zdo);
    }

    // Lists the object among the portals when it was made from one of the game's portal prefabs.
    public void AddIfPortal(ZDO zdo)
    {
        if (Game.PortalPrefabHash.Contains(zdo.GetPrefab()) && !m_portalObjects.Contains(zdo))
            m_portalObjects.Add(zdo);
    }

    public List<ZDO> GetPortalList() => m_portalObjects;

    // The objects in the sector and in the sectors within the area around it.
    public void FindSectorObjects(Vector2s sector, SimulationDistance area, List<ZDO> sectorObjects)
    {
        int reach = area.m_area + (area.m_includeDistant ? area.m_distantArea : 0);
        foreach (var zdo in m_objectsByID.Values)
        {
            var at = zdo.GetSector();
            if (System.Math.Abs(at.x - sector.x) <= reach && System.Math.Abs(at.y - sector.y) <= reach)
                sectorObjects.Add(zdo);
        }
    }
}

// How far around a sector the objects are looked for: the near area, and the distant ring beyond it when included.
public readonly struct SimulationDistance(int area, int distantArea, bool includeDistant)
{
    public readonly int m_area = area;
    public readonly int m_distantArea = distantArea;
    public readonly bool m_includeDistant = includeDistant;
}
