// Stand-in for the game's Ship and ShipControlls (global namespace): only the members this plug-in calls.
// A ship knows who is aboard; its helm is held by one player at a time, recorded on the ship's ZDO.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Ship : MonoBehaviour
{
    private static readonly List<Ship> s_currentShips = new();

    public ZNetView m_nview;
    public ShipControlls m_shipControlls;
    public readonly List<Player> m_players = new();
    // How fast and which way the ship moves, as its rigid body carries it.
    public Vector3 m_velocity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_shipControlls = GetComponentInChildren<ShipControlls>();
        s_currentShips.Add(this);
    }

    public void OnDestroy() => s_currentShips.Remove(this);

    public void Update() => CustomFixedUpdate(Time.deltaTime);

    // The owner moves the ship, the players aboard with it; its ZDO follows.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (m_nview == null || !m_nview.IsOwner())
            return;
        Vector3 step = m_velocity * fixedDeltaTime;
        transform.position += step;
        foreach (var player in m_players)
            if (player != null)
                player.transform.position += step;
        m_nview.GetZDO().SetPosition(transform.position);
    }

    // The ship the local player is aboard.
    public static Ship GetLocalShip() =>
        Player.m_localPlayer == null ? null : s_currentShips.Find(ship => ship != null && ship.m_players.Contains(Player.m_localPlayer));
}

public class ShipControlls : MonoBehaviour
{
    public Ship m_ship;

    public void Awake() => m_ship = Hierarchy.InParents<Ship>(this);

    // The player id of the one at the helm, 0 when nobody holds it.
    public long GetUser()
    {
        var view = m_ship != null ? m_ship.m_nview : null;
        return view != null && view.IsValid() ? view.GetZDO().GetLong(ZDOVars.s_user, 0L) : 0L;
    }

    // Use: takes the free helm, or lets go of it.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        var view = m_ship != null ? m_ship.m_nview : null;
        if (hold || character is not Player player || view == null || !view.IsValid())
            return false;
        long user = GetUser();
        if (user == player.GetPlayerID())
        {
            view.GetZDO().Set(ZDOVars.s_user, 0L);
            player.m_shipControl = null;
        }
        else if (user == 0L)
        {
            view.GetZDO().Set(ZDOVars.s_user, player.GetPlayerID());
            player.m_shipControl = this;
        }
        return true;
    }
}
