/*
 * Remembers the local player's home hub portal separately for each world, as a string in the
 * player's custom data under a key built from the world UID. Load, Save and Clear do nothing when
 * there is no local player or no network instance; Load then returns null and Save false.
 */
using ZalraRia.Threshold.Routing;

namespace ZalraRia.Threshold.Runtime.Map
{
    public static class ThresholdHomeHub
    {
        public static string Load()
        {
            var player = Player.m_localPlayer;
            var znet = ZNet.instance;
            if (player == null || znet == null)
                return null;
            return player.m_customData.TryGetValue(
                HomeHub.DataKey(znet.GetWorldUID()), out var raw)
                ? HomeHub.Parse(raw) : null;
        }

        public static bool Save(Threshold.Portals.PortalEntry hub)
        {
            var player = Player.m_localPlayer;
            var znet = ZNet.instance;
            if (player == null || znet == null || hub == null || !HomeHub.CanSet(hub))
                return false;
            // Overwrites any earlier home for this world; HomeHub.CanSet has already vetted the
            // portal.
            player.m_customData[HomeHub.DataKey(znet.GetWorldUID())] = HomeHub.Format(hub);
            return true;
        }

        public static void Clear()
        {
            var player = Player.m_localPlayer;
            var znet = ZNet.instance;
            if (player == null || znet == null)
                return;
            player.m_customData.Remove(HomeHub.DataKey(znet.GetWorldUID()));
        }
    }
}
