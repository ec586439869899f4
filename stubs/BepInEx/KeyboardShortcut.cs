// Stand-in for the BepInEx loader's KeyboardShortcut (BepInEx.Configuration): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    /// <summary>
    /// A main key with modifier keys, written "Main + Modifier + ...". It is pressed while the main
    /// key and every modifier are held.
    /// </summary>
    public readonly struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        private readonly KeyCode[] keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            keys = mainKey == KeyCode.None
                ? new KeyCode[0]
                : new[] { mainKey }.Concat((modifiers ?? new KeyCode[0]).Where(k => k != KeyCode.None && k != mainKey).Distinct()).ToArray();
        }

        public static KeyboardShortcut Empty => new KeyboardShortcut(KeyCode.None);

        public KeyCode MainKey => keys != null && keys.Length > 0 ? keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => (keys ?? new KeyCode[0]).Skip(1);

        /// <summary>Reads "Main + Modifier + ..."; text that names an unknown key gives Empty.</summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            KeyCode[] parsed = new KeyCode[0];
            try
            {
                parsed = (str ?? "").Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => (KeyCode)Enum.Parse(typeof(KeyCode), part.Trim(), true)).ToArray();
            }
            catch (ArgumentException)
            {
                return Empty;
            }
            return parsed.Length == 0 ? Empty : new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
        }

        public string Serialize() => string.Join(" + ", (keys ?? new KeyCode[0]).Select(k => k.ToString()));

        /// <summary>Whether the main key and every modifier are held now.</summary>
        public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => MainKey == KeyCode.None ? "Not set" : Serialize();

        public bool Equals(KeyboardShortcut other) => (keys ?? new KeyCode[0]).SequenceEqual(other.keys ?? new KeyCode[0]);
        public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);
        public override int GetHashCode() => (keys ?? new KeyCode[0]).Aggregate(17, (hash, key) => hash * 31 + (int)key);
    }
}
