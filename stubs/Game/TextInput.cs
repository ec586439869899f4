// Stand-in for the game's TextInput, TextReceiver and ZInput (global namespace): only the members this plug-in calls.
// The shared text box asks for a text on behalf of a receiver and hands it what is entered; ZInput is where the
// pointer is.
using UnityEngine;

public interface TextReceiver
{
    string GetText();

    void SetText(string text);
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public TextReceiver m_queuedSign;
    public string m_topic = "";
    public string m_text = "";
    public int m_charLimit;
    private bool m_visible;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    // Opens the box under a topic, filled with the receiver's current text.
    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_topic = Localization.instance.Localize(topic);
        m_charLimit = charLimit;
        m_text = sign.GetText() ?? "";
        m_visible = true;
    }

    // The player confirmed the text: the receiver gets it, cut to the limit.
    public void OnEnter(string text)
    {
        if (!m_visible)
            return;
        text ??= "";
        if (m_charLimit > 0 && text.Length > m_charLimit)
            text = text.Substring(0, m_charLimit);
        var sign = m_queuedSign;
        Hide();
        sign?.SetText(text);
    }

    public void Hide()
    {
        m_visible = false;
        m_queuedSign = null;
    }
}

public static class ZInput
{
    // The pointer's place on the screen, in pixels from the bottom left.
    public static Vector3 pointerPosition { get; set; }
}
