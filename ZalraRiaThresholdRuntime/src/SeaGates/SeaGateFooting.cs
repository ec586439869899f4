using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.SeaGates;

/// <summary>
/// One water sample's reading: where it stood, how shallow it is, and whether it is usable.
/// </summary>
internal readonly struct DepthSample
{
    public readonly Vector3 Surface;
    public readonly float Depth;
    public readonly int Side;
    public readonly bool Ok;

    /// <summary>Construct a depth sample from a water-surface probe.</summary>
    public DepthSample(Vector3 surface, float depth, int side, bool ok)
    {
        Surface = surface;
        Depth = depth;
        Side = side;
        Ok = ok;
    }
}

/// <summary>The ghost half of the footing rule.</summary>
[HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
public static class PillarGhostPatch
{
    /// <summary>
    /// Runs after every ghost update, so the footing check tracks the ghost as it moves.
    /// </summary>
    [HarmonyPostfix]
    public static void Postfix(Player __instance)
        => SeaGateFooting.Check(__instance);
}

/// <summary>
/// The confirmed-placement half: explains a placement that was refused.
/// </summary>
[HarmonyPatch(typeof(Player), "TryPlacePiece")]
public static class SeaGateFootingPlacePatch
{
    [HarmonyPostfix]
    public static void Postfix(Player __instance, bool __result)
    {
        // Successful placements pass silently. Only a refused one gets an explanation.
        if (!__result) SeaGateFooting.Explain(__instance);
    }
}
/// <summary>
/// Holds the destination as two points rather than a GateGeometry. DestGeometry rebuilds it on each
/// read.
/// </summary>
public readonly struct JumpGrant
{
    public readonly long SourceId;
    public readonly long DestId;
    public readonly Vector3 DestAnchor;
    public readonly Vector3 DestPartner;
    public readonly int DestSides;
    public readonly float ReceivedAt;

    public JumpGrant(long sourceId, long destId, Vector3 destAnchor, Vector3 destPartner, int destSides, float receivedAt)
    {
        SourceId = sourceId;
        DestId = destId;
        DestAnchor = destAnchor;
        DestPartner = destPartner;
        DestSides = destSides;
        ReceivedAt = receivedAt;
    }

    public GateGeometry DestGeometry => new(DestAnchor, DestPartner);
}

[HarmonyPatch(typeof(Game), "OnDestroy")]
public static class SeaGateGrantTeardownPatch
{
    /// <summary>
    /// Grants are cleared when the game object is destroyed, so none carry into the next session.
    /// </summary>
    [HarmonyPostfix]
    public static void Postfix() => SeaGateGrant.Clear();
}

/// <summary>Whether a pillar ghost stands in water of a usable depth, and why not.</summary>
public static class SeaGateFooting
{
    /// <summary>How much higher or lower than its partner a pillar may stand, in meters.</summary>
    public const float MaxRise = 2f;

    /// <summary>How far out of the gate the water is sampled on each side, in meters.</summary>
    private const float SideReach = 8f;

    /// <summary>The hint last said for the ghost, so it is said once, not every frame.</summary>
    private static string said;

    /// <summary>The deepest water a pillar may stand in: 2 m, or the gate's own minimum if that is more.</summary>
    public static float MaxDepth => Mathf.Max(2f, SeaGateConfig.MinWaterDepth.Value);

    public static void Check(Player player)
    {
        GameObject ghost = Ghost(player);
        if (ghost == null)
        {
            said = null;
            return;
        }
        Vector3 at = ghost.transform.position;
        string refusal = Refusal(at, null);
        if (refusal != null)
            player.m_placementValid = false;
        string hint = refusal ?? (SeaGatePillar.Candidate(at, null) != null ? ThresholdText.Text("sg_pair_ok") : null);
        if (hint != null && hint != said)
            player.Message(MessageHud.MessageType.Center, hint);
        said = hint;
    }

    /// <summary>Forgets the hint last said, as a new session starts with none.</summary>
    public static void Forget() => said = null;

    public static void Explain(Player player)
    {
        GameObject ghost = Ghost(player);
        string refusal = ghost != null ? Refusal(ghost.transform.position, null) : null;
        // A pillar refused for another reason (a ward, say) keeps the game's own message.
        if (refusal != null)
            player.Message(MessageHud.MessageType.Center, refusal + "\n" + ThresholdText.Text("sg_fix_hint"));
    }

    /// <summary>The water at a point: its surface above the point, its depth, and whether a ship floats there.</summary>
    internal static DepthSample Sample(Vector3 point, int side)
    {
        ZoneSystem zone = ZoneSystem.instance;
        if (zone == null)
            return new DepthSample(point, 0f, side, false);
        float depth = zone.m_waterLevel - zone.GetGroundHeight(point);
        return new DepthSample(new Vector3(point.x, zone.m_waterLevel, point.z), depth, side,
            depth > 0f && depth >= SeaGateConfig.MinWaterDepth.Value);
    }

    /// <summary>
    /// Why a pillar may not stand at a point, or null: the water under it, then the unpaired pillar
    /// it would pair with (the nearest within twice Max Gate Width).
    /// </summary>
    public static string Refusal(Vector3 at, ZDO self)
    {
        DepthSample foot = Sample(at, 0);
        float min = SeaGateConfig.MinWaterDepth.Value;
        if (foot.Depth <= 0f)
            return ThresholdText.Text("sg_pair_nowater");
        if (foot.Depth < min)
            return ThresholdText.Format("sg_pair_shallow", Meters(foot.Depth), Meters(min));
        if (foot.Depth > MaxDepth)
            return ThresholdText.Format("sg_pair_deep", Meters(foot.Depth), Meters(MaxDepth));
        ZDO partner = SeaGatePillar.Candidate(at, self);
        if (partner == null)
            return null;
        var line = new GateGeometry(partner.GetPosition(), at);
        if (line.Width > SeaGateConfig.MaxGateWidth.Value)
            return ThresholdText.Format("sg_pair_far", Meters(line.Width), Meters(SeaGateConfig.MaxGateWidth.Value));
        if (line.Width < SeaGateConfig.MinGateWidth.Value)
            return ThresholdText.Format("sg_pair_close", Meters(line.Width), Meters(SeaGateConfig.MinGateWidth.Value));
        if (line.Rise > MaxRise)
            return ThresholdText.Format("sg_pair_height", Meters(line.Rise), Meters(MaxRise));
        return null;
    }

    /// <summary>The sides of a gate a ship can float on: bit 1 for side +1, bit 2 for side -1.</summary>
    public static int Sides(GateGeometry line)
    {
        int sides = 0;
        foreach (int side in new[] { 1, -1 })
            if (Sample(line.Center + line.Out(side) * SideReach, side).Ok)
                sides |= side > 0 ? 1 : 2;
        return sides;
    }

    // The ghost of a Sea Gate Pillar being placed, while sea gates are on.
    private static GameObject Ghost(Player player)
    {
        GameObject ghost = player != null && SeaGateConfig.On ? player.m_placementGhost : null;
        return ghost != null && Utils.GetPrefabName(ghost) == SeaGatePillar.PrefabName ? ghost : null;
    }

    private static string Meters(float value) => value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
}
