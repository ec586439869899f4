// Stand-in for the game's Player (global namespace): only the members this plug-in calls.
// Teleporting as the game does it: TeleportTo starts a jump, UpdateTeleport moves the player at 2 s and
// ends a near jump there; a far jump lands after 8 s once the target area is ready.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public static Player m_localPlayer;

    private static readonly List<Player> s_players = new();

    public long m_playerID;
    public string m_playerName = "";
    public Dictionary<string, string> m_customData = new();
    public bool m_sleeping;

    public bool m_teleporting;
    public bool m_distantTeleport;
    public float m_teleportTimer;
    public float m_teleportCooldown = 10f;
    public Vector3 m_teleportFromPos;
    public Quaternion m_teleportFromRot = Quaternion.identity;
    public Vector3 m_teleportTargetPos;
    public Quaternion m_teleportTargetRot = Quaternion.identity;

    // The helm the player holds, and the ghost of the piece being placed.
    public ShipControlls m_shipControl;
    public GameObject m_placementGhost;
    public bool m_placementValid;

    public override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this)
            m_localPlayer = null;
    }

    public void Update()
    {
        UpdateTeleport(Time.deltaTime);
        UpdatePlacementGhost(false);
        // What the game's transform sync does: the owner's ZDO follows the player.
        if (m_nview != null && m_nview.IsOwner())
            m_nview.GetZDO().SetPosition(transform.position);
    }

    // Dying: the player's health is gone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath() => m_health = 0f;

    public static Player GetPlayer(long playerID) => s_players.Find(player => player.GetPlayerID() == playerID);

    public override bool IsPlayer() => true;

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name ?? "";
        if (m_nview != null && m_nview.IsOwner())
            m_nview.GetZDO().Set(ZDOVars.s_playerID, playerID);
    }

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    public bool IsSleeping() => m_sleeping;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null)
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public Ship GetControlledShip() => m_shipControl != null ? m_shipControl.m_ship : null;

    public bool IsTeleporting() => m_teleporting;

    public bool ShowTeleportAnimation() => m_teleporting && m_distantTeleport;

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        if (IsTeleporting() || m_teleportCooldown < 2f)
            return false;
        m_teleporting = true;
        m_distantTeleport = distantTeleport;
        m_teleportTimer = 0f;
        m_teleportCooldown = 0f;
        m_teleportFromPos = transform.position;
        m_teleportFromRot = transform.rotation;
        m_teleportTargetPos = pos;
        m_teleportTargetRot = rot;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTeleport(float dt)
    {
        if (!m_teleporting)
        {
            m_teleportCooldown += dt;
            return;
        }
        m_teleportCooldown = 0f;
        m_teleportTimer += dt;
        if (m_teleportTimer <= 2f)
            return;
        transform.SetPositionAndRotation(m_teleportTargetPos, m_teleportTargetRot);
        if (!m_distantTeleport)
        {
            m_teleporting = false;
            return;
        }
        if (m_teleportTimer > 8f && (ZNetScene.instance == null || ZNetScene.instance.IsAreaReady(m_teleportTargetPos)))
            m_teleporting = false;
    }

    // The ghost of the piece being placed may stand where the player has access.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null)
            return;
        m_placementValid = PrivateArea.CheckAccess(m_placementGhost.transform.position, 0f, flashGuardStone);
    }

    // Places the piece at the ghost: a new object made from the piece's prefab, created by this player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece(Piece piece)
    {
        UpdatePlacementGhost(true);
        if (piece == null || m_placementGhost == null || !m_placementValid || ZDOMan.instance == null || ZNetScene.instance == null)
        {
            Message(MessageHud.MessageType.Center, "$msg_invalidplacement");
            return false;
        }
        var ghost = m_placementGhost.transform;
        var zdo = ZDOMan.instance.CreateNewZDO(ghost.position, Utils.GetPrefabName(piece.gameObject).GetStableHashCode());
        zdo.SetRotation(ghost.rotation);
        var placed = ZNetScene.instance.CreateObject(zdo);
        var made = placed != null ? placed.GetComponent<Piece>() : null;
        if (made == null)
        {
            ZDOMan.instance.DestroyZDO(zdo);
            return false;
        }
        made.SetCreator(GetPlayerID());
        return true;
    }
}
