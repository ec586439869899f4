// Stand-in for the game's MonsterAI (global namespace): only the members this plug-in calls.
// A creature follows whom it is told to follow; an untamed one targets the nearest living player it can see.
using System.Runtime.CompilerServices;
using UnityEngine;

public class MonsterAI : MonoBehaviour
{
    public float m_viewRange = 30f;
    public Character m_character;
    public Character m_targetCreature;
    public GameObject m_follow;

    public void Awake() => m_character = GetComponent<Character>();

    public void Update()
    {
        if (m_character != null && !m_character.IsDead())
            UpdateTarget(m_character as Humanoid, Time.deltaTime, out _, out _);
    }

    public GameObject GetFollowTarget() => m_follow;

    public void SetFollowTarget(GameObject go) => m_follow = go;

    // Picks the target: a tame one picks none; otherwise the nearest living player in view.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UpdateTarget(Humanoid humanoid, float dt, out bool canHearTarget, out bool canSeeTarget)
    {
        canHearTarget = false;
        canSeeTarget = false;
        m_targetCreature = null;
        if (m_character == null || m_character.IsTamed())
            return false;
        float best = m_viewRange * m_viewRange;
        foreach (var other in Character.GetAllCharacters())
        {
            if (other == null || other == m_character || !other.IsPlayer() || other.IsDead())
                continue;
            float distance = Utils.DistanceSqr(transform.position, other.transform.position);
            if (distance > best)
                continue;
            best = distance;
            m_targetCreature = other;
        }
        canSeeTarget = canHearTarget = m_targetCreature != null;
        return canSeeTarget;
    }
}
