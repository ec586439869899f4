using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraRia.Threshold.Integration;

// One installed portal product Threshold steps aside for, by its plugin GUID.
public sealed class SourcePlugin
{
    /// <summary>
    /// Sources are created only in ProductStepAside, so the recognised set is fixed.
    /// </summary>
    internal SourcePlugin(string guid, string name)
    {
        Guid = guid;
        Name = name;
    }

    public string Guid { get; }
    public string Name { get; }
}

// The result of deciding which installed products Threshold steps aside for.
public sealed class StepAsideDecision
{
    internal StepAsideDecision(IReadOnlyList<SourcePlugin> installed)
    {
        Installed = installed;
        // Distinct removes duplicate names, so both PotalMap spellings installed together still
        // show the name once.
        SourceNames = string.Join(" and ", installed.Select(s => s.Name).Distinct());
    }

    // Threshold stands aside when at least one source is installed.
    public bool SteppedAside => Installed.Count > 0;

    // The portal products that are present, in recognition order.
    public IReadOnlyList<SourcePlugin> Installed { get; }

    // The names of the present sources, joined with "and", for the console notice.
    public string SourceNames { get; }
}

// Whether Threshold steps aside for one of its supported sources.
public static class ProductStepAside
{
    /// <summary>
    /// The order of this list is the recognition order reported in Installed.
    /// </summary>
    public static readonly SourcePlugin PortalSelector = new(Conversion.PortalSelectorImport.SourceGuid, Conversion.PortalSelectorImport.SourceName);
    public static readonly SourcePlugin PotalMap = new("com.mapmaker.potalmap", "PotalMap");
    // The renamed spelling reuses the PotalMap source's name.
    public static readonly SourcePlugin PotalMapRenamed = new("com.mapmaker.portalmap", "PotalMap");
    /// <summary>
    /// Each GUID is compared with exact case. A differently cased or extended GUID is not
    /// recognised.
    /// </summary>
    public static readonly SourcePlugin Wayfare = new(Conversion.WayfareImport.SourceGuid, Conversion.WayfareImport.SourceName);

    public static IReadOnlyList<SourcePlugin> Sources { get; } = Array.AsReadOnly(new[] { PortalSelector, PotalMap, PotalMapRenamed, Wayfare });

    // The notice shown when one source is installed.
    public const string NoticeKey = "step_aside";

    // Decides which of the supported sources are present. A null identifier
    // names no product and never matches.
    public static StepAsideDecision Decide(IEnumerable<string> installedGuids)
    {
        // An empty sequence is valid and gives a decision that does not step aside.
        if (installedGuids is null) throw new ArgumentNullException(nameof(installedGuids));
        // The set removes duplicate GUIDs, so a source is listed at most once however often its
        // GUID appears.
        var installed = new HashSet<string>(installedGuids.Where(g => g is not null), StringComparer.Ordinal);
        // The result is filtered from Sources rather than from the input, so the order always
        // follows Sources whatever order the GUIDs arrive in.
        return new StepAsideDecision(Sources.Where(s => installed.Contains(s.Guid)).ToList());
    }
}
