namespace ZalraRia.Threshold.Localization
{
    /// <summary>A translation key and the number of placeholders its translation takes.</summary>
    public readonly struct TextKey
    {
        /// <summary>A key and its placeholder count.</summary>
        public TextKey(string key, int arguments)
        {
            Key = key;
            // Arguments is stored as given; nothing here checks it against the translation.
            Arguments = arguments;
        }

        /// <summary>The key as it appears in the language files.</summary>
        public string Key { get; }

        /// <summary>How many numbered placeholders the translation carries, zero when it has none.</summary>
        public int Arguments { get; }

        /// <inheritdoc />
        public override string ToString() => Key;
    }
}
