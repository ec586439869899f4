namespace ZalraRia.Threshold.Portals;

using ZalraRia.Threshold.Access;

/// <summary>The keys and values the portal properties carry.</summary>
public static class PortalFields
{
    public const string ModeKey = "threshold.mode";
    public const string OwnerKey = "threshold.owner";
    public const string HubKey = "threshold.hub";

    public const int NoMode = -1;

    /// <summary>A raw value that is negative or not a defined mode reads as Public.</summary>
    public static AccessMode Mode(int raw)
    {
        // Negative raws include NoMode, which therefore also reads as Public.
        return raw < 0 || !System.Enum.IsDefined(typeof(AccessMode), raw) ? AccessMode.Public : (AccessMode)raw;
    }
}
