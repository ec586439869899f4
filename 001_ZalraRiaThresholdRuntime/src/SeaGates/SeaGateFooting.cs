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
    public static void Check(Player player)
    {
    }

    public static void Explain(Player player)
    {
    }
}
