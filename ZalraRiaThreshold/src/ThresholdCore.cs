/*
 * Holds fixed identity strings: plugin id, product name and version, family, and the prefixes that
 * namespace tokens, Zdo keys and character data.
 */
namespace ZalraRia.Threshold;

public static class ThresholdCore
{
    public const string PluginGuid = "com.cyribex.threshold";
    public const string ProductName = "Threshold";
    public const string ProductVersion = "0.3.10";
    public const string Family = "Waystone";
    public const string TokenNamespace = "threshold";
    public const string TokenPrefix = "cyribex_threshold_";
    public const string ZdoPrefix = "threshold.";
    public const string CharacterDataPrefix = "Threshold.";
    public const string SupportedGameVersion = "1.0.17";
}
