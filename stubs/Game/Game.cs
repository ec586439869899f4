// Stand-in for the game's Game, PlayerStatType and RandEventSystem (global namespace): only the members this plug-in calls.
// The running world: the player's statistics, the prefabs that are portals, and the boss event in progress.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Game : MonoBehaviour
{
    public static Game instance;

    // The prefabs whose objects are listed as portals.
    private static readonly List<int> s_portalPrefabHash = new()
    {
        "portal_wood".GetStableHashCode(),
        "portal_stone".GetStableHashCode(),
        "portal".GetStableHashCode(),
    };

    public static List<int> PortalPrefabHash
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => s_portalPrefabHash;
    }

    public readonly Dictionary<PlayerStatType, float> m_playerStats = new();

    public void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void IncrementPlayerStat(PlayerStatType stat, float amount = 1f) =>
        m_playerStats[stat] = m_playerStats.GetValueOrDefault(stat) + amount;
}

public enum PlayerStatType
{
    PortalsUsed,
}

public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;

    // The name of the boss event running now, null when there is none.
    public string m_bossEvent;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public string GetBossEvent() => m_bossEvent;
}
