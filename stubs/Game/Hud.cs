// Stand-in for the game's Hud (the loading screen of a far jump) and MessageHud (global namespace): only the
// members this plug-in calls. Nothing is drawn: the screen keeps its fade, the message hud the messages shown.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public const float FadeSeconds = 1f;

    public static Hud instance;

    public CanvasGroup m_loadingScreen;
    public bool m_haveSetupLoadScreen;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Update() => UpdateBlackScreen(Player.m_localPlayer, Time.deltaTime);

    // Fades to black while the player is on a far jump, and back once it is over.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateBlackScreen(Player player, float dt)
    {
        if (m_loadingScreen == null)
            return;
        if (player != null && !player.IsDead() && player.ShowTeleportAnimation())
        {
            m_loadingScreen.gameObject.SetActive(true);
            m_loadingScreen.alpha = Mathf.MoveTowards(m_loadingScreen.alpha, 1f, dt / FadeSeconds);
            m_haveSetupLoadScreen = true;
            return;
        }
        m_haveSetupLoadScreen = false;
        m_loadingScreen.alpha = Mathf.MoveTowards(m_loadingScreen.alpha, 0f, dt / FadeSeconds);
        if (m_loadingScreen.alpha <= 0f)
            m_loadingScreen.gameObject.SetActive(false);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    // The message in the middle of the screen now, and the ones listed at the top left, oldest first.
    public string m_centerMessage = "";
    public readonly List<string> m_topLeftMessages = new();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool quiet = false, bool localize = true)
    {
        if (localize)
            text = Localization.instance.Localize(text);
        if (amount > 1)
            text += " x" + amount;
        if (type == MessageType.Center)
            m_centerMessage = text;
        else
            m_topLeftMessages.Add(text);
    }
}
