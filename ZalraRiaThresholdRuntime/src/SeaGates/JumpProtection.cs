/*
 * Shields the local player from damage for a timed window: Start pushes out a shared deadline, and
 * Harmony prefixes that return false skip Character's RPC_Damage and ApplyDamage while that
 * deadline lies ahead.
 */
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Threshold.Runtime.SeaGates
{
	public static class JumpProtection
	{
		private static float until;

		public static bool Active => Time.time < until;

		public static void Start(float seconds)
		{
			// Only ever extends the deadline, and negative seconds count as zero.
			until = Mathf.Max(until, Time.time + Mathf.Max(0f, seconds));
		}

		public static void Clear()
		{
			until = 0f;
		}

		internal static bool Shields(Character character)
		{
			return Active && character != null && character == Player.m_localPlayer;
		}
	}

	[HarmonyPatch(typeof(Character), "RPC_Damage")]
	public static class JumpProtectionHitPatch
	{
		[HarmonyPrefix]
		public static bool Prefix(Character __instance)
		{
			return !JumpProtection.Shields(__instance);
		}
	}

	[HarmonyPatch(typeof(Character), "ApplyDamage")]
	public static class JumpProtectionDamagePatch
	{
		[HarmonyPrefix]
		public static bool Prefix(Character __instance)
		{
			return !JumpProtection.Shields(__instance);
		}
	}
}
