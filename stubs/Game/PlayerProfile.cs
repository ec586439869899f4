// Stand-in for the game's PlayerProfile (global namespace): only the members this plug-in calls.
// The saved player: where they stood when they logged out, to start there next time.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerProfile
{
    public Vector3 m_logoutPoint;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveLogoutPoint()
    {
        if (Player.m_localPlayer != null)
            m_logoutPoint = Player.m_localPlayer.transform.position;
    }
}
