// Stand-in for the game's Character, Humanoid and HitData (global namespace): only the members this plug-in calls.
// A living thing with health: hits arrive through its RPC_Damage call and take health away until it dies.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new();

    public ZNetView m_nview;
    public float m_health = 100f;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_characters.Add(this);
        if (m_nview != null && m_nview.IsValid())
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public virtual bool IsPlayer() => false;

    public bool IsTamed() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_tamed);

    public bool IsDead() => m_health <= 0f;

    // Chest height: where the game measures reach from.
    public Vector3 GetCenterPoint() => transform.position + new Vector3(0f, 1f, 0f);

    // A hit sent to the character's owner.
    public void Damage(HitData hit)
    {
        if (m_nview != null && m_nview.IsValid())
            m_nview.InvokeRPC("RPC_Damage", hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_nview == null || !m_nview.IsOwner() || IsDead() || hit == null)
            return;
        ApplyDamage(hit, true, true, HitData.DamageModifier.Normal);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod)
    {
        float damage = mod switch
        {
            HitData.DamageModifier.Immune or HitData.DamageModifier.Ignore => 0f,
            HitData.DamageModifier.Resistant => hit.m_damage / 2f,
            HitData.DamageModifier.Weak => hit.m_damage * 1.5f,
            _ => hit.m_damage,
        };
        m_health -= damage;
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new();

    public Inventory GetInventory() => m_inventory;
}

public class HitData
{
    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
    }

    public float m_damage;
}
