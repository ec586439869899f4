// Stand-in for the game's StringExtensionMethods (global namespace): only the members this plug-in calls.
using System.Text.RegularExpressions;

public static class StringExtensionMethods
{
    // A hash that is the same in every process and run (string.GetHashCode is not): 32-bit FNV-1a over the UTF-16 units.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return (int)hash;
        }
    }

    private static readonly Regex RichTextTag = new("<[^<>]*>", RegexOptions.Compiled);

    // The text without its rich-text markup (<b>, <color=...>, ...).
    public static string RemoveRichTextTags(this string text) => text == null ? null : RichTextTag.Replace(text, "");
}
