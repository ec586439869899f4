// Stand-in for the game's Localization (global namespace): only the members this plug-in calls.
// Replaces each $token of a text by its word in the current language; a token without a word stays as it is.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization m_instance;

    private static readonly Regex Token = new(@"\$[A-Za-z0-9_]+", RegexOptions.Compiled);

    private readonly Dictionary<string, string> m_translations = new();

    public static Localization instance => m_instance ??= new Localization();

    // Adds or replaces the word for a token (written without its '$').
    public void AddWord(string key, string text) => m_translations[key] = text;

    public string Localize(string text) =>
        string.IsNullOrEmpty(text) ? text : Token.Replace(text, match =>
            m_translations.TryGetValue(match.Value.Substring(1), out var word) ? word : match.Value);
}
