// Stand-in for the game's Piece and PrivateArea (the ward) (global namespace): only the members this plug-in calls.
// A piece records who built it on its ZDO; an enabled ward keeps everyone but its builder and the players it
// permits out of its radius.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public Sprite m_icon;
    public string m_name = "";
    public string m_description = "";
    public Requirement[] m_resources = new Requirement[0];
    public ZNetView m_nview;

    // One item of what the piece costs.
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public long GetCreator() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L) : 0L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        if (m_nview != null && m_nview.IsOwner())
            m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }
}

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new();

    public float m_radius = 32f;
    public bool m_enabled = true;
    public Piece m_piece;
    public readonly List<long> m_permittedPlayers = new();

    public void Awake()
    {
        m_piece = GetComponent<Piece>();
        m_allAreas.Add(this);
    }

    public void OnDestroy() => m_allAreas.Remove(this);

    // Whether the local player may act at the point: no enabled ward that leaves them out covers it.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (var area in m_allAreas)
            if (area != null && area.m_enabled && area.IsInside(point, radius) && !area.HaveLocalAccess())
                return false;
        return true;
    }

    private bool IsInside(Vector3 point, float radius)
    {
        float dx = point.x - transform.position.x, dz = point.z - transform.position.z;
        return dx * dx + dz * dz <= (m_radius + radius) * (m_radius + radius);
    }

    private bool HaveLocalAccess()
    {
        var player = Player.m_localPlayer;
        if (player == null)
            return false;
        long id = player.GetPlayerID();
        return (m_piece != null && m_piece.GetCreator() == id) || m_permittedPlayers.Contains(id);
    }
}
