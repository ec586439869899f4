using System;
using System.Globalization;
using System.Text;

namespace ZalraRia.Threshold.Picker
{
    /// <summary>
    /// Search-text normalisation — folds a name down to what two players type the same way.
    /// </summary>
    /// <remarks>
    /// <para>
    /// One definition for the picker's search filter and its name order, so the two fold alike.
    /// </para>
    /// <para>
    /// The label shown keeps an accent, while a search key folds the accent away, because a player
    /// searching "cafe" should find "Café"; the folded text is never shown.
    /// </para>
    /// </remarks>
    public static class TextFold
    {
        /// <summary>Lower-case, accent-free, whitespace collapsed; null or empty to "".</summary>
        public static string Fold(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            // FormD splits each accented letter into its base letter followed by a separate
            // combining mark, which is what lets the loop below drop the accent alone.
            string decomposed = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            bool pendingSpace = false;
            foreach (char c in decomposed)
            {
                // After decomposition an accent is its own combining mark. Dropping the mark is the
                // fold: Café matches cafe.
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                if (char.IsWhiteSpace(c))
                {
                    // A space is only remembered once something has been written, so leading
                    // whitespace is dropped. A space is only written before the next kept
                    // character, so trailing whitespace is dropped too. Any run of whitespace
                    // becomes one space: "  Café\t bar " folds to "cafe bar".
                    pendingSpace = sb.Length > 0;
                    continue;
                }
                if (pendingSpace)
                {
                    sb.Append(' ');
                    pendingSpace = false;
                }

                // ß has no single-letter lower-case fold, so it is folded to ss by hand.
                if (c == '\u00DF')
                {
                    // Appended as two letters, so the result can be longer than the input; the
                    // builder's starting capacity is only a hint.
                    sb.Append("ss");
                    continue;
                }
                // Invariant lower-casing, so the same name folds the same way whatever the
                // player's culture is.
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }
    }
}
