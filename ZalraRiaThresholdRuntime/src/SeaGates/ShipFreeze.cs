using System.Collections.Generic;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>Holds a stopped ship still, and keeps a held or shielded ship from harm.</summary>
public static class ShipFreeze
{
    private static readonly HashSet<ZDO> known = new();

    public static void KnowShip(ZDO shipZdo)
    {
        if (shipZdo != null)
            known.Add(shipZdo);
    }

    public static void Clear() => known.Clear();

    /// <summary>
    /// Prefix of the ship's physics step: a ship a gate holds stays where its ZDO says (where it
    /// stopped, or where the jump put it), and moves no further.
    /// </summary>
    internal static bool BeforeFixedUpdate(Ship __instance)
    {
        ZDO zdo = Zdo(__instance);
        if (zdo == null || !SeaGateFields.Held(zdo))
            return true;
        __instance.transform.SetPositionAndRotation(zdo.GetPosition(), zdo.GetRotation());
        return false;
    }

    /// <summary>Prefix of a built thing's damage: a held ship, or one in its shield time, takes none.</summary>
    internal static bool BeforeDamage(WearNTear __instance)
    {
        ZDO zdo = Zdo(__instance != null ? __instance.GetComponent<Ship>() : null);
        return zdo == null || !(SeaGateFields.Held(zdo) || zdo.GetLong(SeaGateFields.ShieldKey, 0L) > SeaGateFields.Now);
    }

    private static ZDO Zdo(Ship ship)
    {
        ZNetView view = ship != null ? ship.m_nview : null;
        ZDO zdo = view != null && view.IsValid() ? view.GetZDO() : null;
        return zdo != null && known.Contains(zdo) ? zdo : null;
    }
}
