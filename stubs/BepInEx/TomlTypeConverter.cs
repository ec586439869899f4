// Stand-in for the BepInEx loader's TomlTypeConverter (BepInEx.Configuration): only the members this plug-in calls.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>Turns setting values into their .cfg text and back (invariant culture; strings escaped to one line).</summary>
    public static class TomlTypeConverter
    {
        public static object ConvertToValue(string value, Type valueType)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (valueType == typeof(string))
                return Unescape(value);
            if (valueType == typeof(KeyboardShortcut))
                return KeyboardShortcut.Deserialize(value);
            if (valueType.IsEnum)
                return Enum.Parse(valueType, value.Trim(), true);
            if (valueType == typeof(bool))
                return bool.Parse(value.Trim());
            // Any other type goes through Convert.ChangeType here, whereas BepInEx throws
            // InvalidOperationException for a type with no registered converter.
            return Convert.ChangeType(value.Trim(), valueType, CultureInfo.InvariantCulture);
        }

        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string))
                return Escape((string)value ?? "");
            if (value is KeyboardShortcut shortcut)
                return shortcut.Serialize();
            if (value is bool flag)
                return flag ? "true" : "false";
            if (value is float single)
                return single.ToString("R", CultureInfo.InvariantCulture);
            if (value is double number)
                return number.ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length)
                {
                    result.Append(c);
                    continue;
                }
                char next = text[++i];
                result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
            }
            return result.ToString();
        }
    }
}
