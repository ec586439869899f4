/*
 * Packs key/value text pairs into one line and reads them back, for the values a player holds for
 * settings a server locks. Encode puts a backslash before every backslash, ';' and '=' and joins
 * pairs as key=value separated by ';'. Decode splits only on unescaped separators and then
 * unescapes. Compose builds one player's line from the locked list, and ServerText looks up the
 * server's stored text for a locked key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraRia.Threshold.Config;

public static class LockedPlayerValues
{
    public static string Encode(IEnumerable<KeyValuePair<string, string>> values)
    {
        if (values == null) throw new ArgumentNullException(nameof(values));
        // A null value is written as empty text, so it decodes back as "" rather than null; for
        // example ("a;b", "x=1") becomes a\;b=x\=1.
        return string.Join(";", values.Select(v => Escape(v.Key) + "=" + Escape(v.Value ?? "")));
    }

    public static IReadOnlyDictionary<string, string> Decode(string text)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        if (string.IsNullOrEmpty(text)) return result;
        foreach (var item in Split(text, ';'))
        {
            var parts = Split(item, '=').ToList();
            // An item with no unescaped '=' or with more than one is skipped rather than failing
            // the whole line; so is the empty item after a trailing ';'.
            if (parts.Count != 2) continue;
            var id = Unescape(parts[0]);
            var value = Unescape(parts[1]);
            // Unescape returns null for a trailing lone backslash, so such a key or value drops
            // the pair. Keys are stored trimmed, and the first occurrence wins over later
            // duplicates.
            if (!string.IsNullOrWhiteSpace(id) && value != null && !result.ContainsKey(id.Trim()))
                result.Add(id.Trim(), value);
        }
        return result;
    }

    /// <summary>The file form of one player's locked values: the keys in the locked
    /// list, each with that player's own text for it; keys without text are left out.</summary>
    public static string Compose(
        string lockedList, Func<string, string> ownText)
    {
        if (ownText == null) throw new ArgumentNullException(nameof(ownText));
        return Encode(ThresholdSettings.ParseLocked(lockedList)
            .Select(id => new KeyValuePair<string, string>(id, ownText(id)))
            .Where(p => p.Value != null)
            .Select(p => new KeyValuePair<string, string>(p.Key, p.Value)));
    }

    /// <summary>The stored text for a key this server currently locks, or null unless
    /// the server binds players and holds a value for that key.</summary>
    public static string ServerText(string id, bool serverBinds,
        IReadOnlyList<string> locked, IReadOnlyDictionary<string, string> values)
    {
        if (locked == null) throw new ArgumentNullException(nameof(locked));
        if (values == null) throw new ArgumentNullException(nameof(values));
        // Null when the server does not bind players, the id is null or not in the locked list, or
        // no value is stored. An empty stored text is returned as it is.
        return serverBinds && id != null && locked.Contains(id) && values.TryGetValue(id, out string stored)
            ? stored : null;
    }

    private static string Escape(string text)
    {
        var builder = new System.Text.StringBuilder(text.Length);
        foreach (var character in text)
        {
            if (character is '\\' or ';' or '=') builder.Append('\\');
            builder.Append(character);
        }
        return builder.ToString();
    }

    private static IEnumerable<string> Split(string text, char separator)
    {
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            // A backslash skips the character after it, so an escaped separator never splits. The
            // last segment is always yielded, even when empty, so "" gives one empty item.
            if (text[i] == '\\') i++;
            else if (text[i] == separator)
            {
                yield return text.Substring(start, i - start);
                start = i + 1;
            }
        }
        yield return text.Substring(start);
    }

    private static string Unescape(string text)
    {
        var builder = new System.Text.StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '\\')
            {
                // A backslash as the last character has nothing to escape, so the whole text is
                // rejected with null.
                if (++i >= text.Length) return null;
            }
            builder.Append(text[i]);
        }
        return builder.ToString();
    }
}
