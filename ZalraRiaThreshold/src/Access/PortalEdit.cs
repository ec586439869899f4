using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Access;

/// <summary>One attempted change of a portal, sent to the host.</summary>
public readonly struct PortalEdit
{
    private PortalEdit(PortalEditKind kind, PortalId portal, string hubName, string author = "")
    {
        Kind = kind;
        Portal = portal;
        HubName = hubName ?? "";
        Author = author ?? "";
    }

    public PortalEditKind Kind { get; }
    public PortalId Portal { get; }
    public string HubName { get; }

    /// <summary>For SetTag: who wrote this tag. Empty for the other kinds.</summary>
    public string Author { get; }

    /// <summary>
    /// Only SetTag sets an author; every other kind leaves Author empty.
    /// </summary>
    public static PortalEdit Cycle(PortalId portal) => new PortalEdit(PortalEditKind.CycleMode, portal, "");
    public static PortalEdit SetHub(PortalId portal, string name) => new PortalEdit(PortalEditKind.SetHub, portal, name);
    public static PortalEdit ClearHub(PortalId portal) => new PortalEdit(PortalEditKind.ClearHub, portal, "");
    /// <param name="author">Who wrote the tag; see Author.</param>
    public static PortalEdit SetTag(PortalId portal, string tag, string author) => new PortalEdit(PortalEditKind.SetTag, portal, tag, author);

    /// <summary>
    /// This rebuilds an edit of any kind from its raw parts, without going through the
    /// kind-specific factories.
    /// </summary>
    internal static PortalEdit Of(PortalEditKind kind, PortalId portal, string name, string author)
        => new PortalEdit(kind, portal, name, author);
}
