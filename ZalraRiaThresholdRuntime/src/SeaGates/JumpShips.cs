/*
 * Tracks ships as they wake. A Harmony postfix on Ship.Awake registers two RPC handlers on the
 * ship's network view that route to ShipJump and JumpChoice, adds the ship to a shared list
 * without duplicates, and passes its ZDO to ShipFreeze. Ships without a view or ZDO are skipped.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace ZalraRia.Threshold.Runtime.SeaGates
{
	public static class JumpShips
	{
		private static readonly List<Ship> ships = new List<Ship>();

		public static List<Ship> Live
		{
			get
			{
				// Destroyed Unity objects compare equal to null, so each read of Live prunes them
				// first.
				ships.RemoveAll(ship => ship == null);
				return ships;
			}
		}

		internal static void Add(Ship ship)
		{
			if (!ships.Contains(ship))
			{
				ships.Add(ship);
			}
		}
	}

	[HarmonyPatch(typeof(Ship), "Awake")]
	public static class ShipJumpAwakePatch
	{
		[HarmonyPostfix]
		public static void Postfix(Ship __instance)
		{
			ZNetView view = __instance == null ? null : __instance.m_nview;
			if (view == null || view.GetZDO() == null)
			{
				return;
			}
			Ship ship = __instance;
			view.Register<int, long>("threshold.SeaGateLanded", (sender, jumpId, playerId) => ShipJump.OnLanded(ship, sender, jumpId, playerId));
			view.Register<int, long>("threshold.SeaGatePick", (sender, stopId, gateId) => JumpChoice.OnPick(ship, sender, stopId, gateId));
			JumpShips.Add(ship);
			ShipFreeze.KnowShip(view.GetZDO());
		}
	}
}
