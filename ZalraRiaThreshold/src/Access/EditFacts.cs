/*
 * Carries the facts a caller gathered about one portal and its world into PortalEdits.Decide, and
 * carries the decision back. EditFacts is read-only input. The EditOutcome holds the refusal, a
 * numeric argument and a list of PortalWrite changes. In each PortalWrite, a null field means
 * "leave this value alone", so a write names only what changes.
 */
using System;
using System.Collections.Generic;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Portals;

namespace ZalraRia.Threshold.Access;

/// What the caller measured about the portal and the world.  The host weighs these facts to
/// decide one edit.
public sealed class EditFacts
{
    public EditFacts(PortalEntry target, IReadOnlyList<PortalEntry> world, long actorId, bool actorIsAdmin,
        long creator, bool accessModesEnabled, HubEditing hubEditing, int maxHubs)
    {
        Target = target;
        // A null world becomes an empty list, so the hub scans in PortalEdits.Decide never meet
        // null.
        World = world ?? Array.Empty<PortalEntry>();
        ActorId = actorId;
        ActorIsAdmin = actorIsAdmin;
        Creator = creator;
        AccessModesEnabled = accessModesEnabled;
        HubEditing = hubEditing;
        MaxHubs = maxHubs;
    }

    /// <summary>
    /// Decide refuses with UnknownPortal when this is null or its id differs from the edit's
    /// portal.
    /// </summary>
    public PortalEntry? Target { get; }

    public IReadOnlyList<PortalEntry> World { get; }

    /// <summary>
    /// Decide treats zero as an unknown player and refuses before any other check.
    /// </summary>
    public long ActorId { get; }

    public bool ActorIsAdmin { get; }

    /// The portal's creator.  Zero when unknown.
    public long Creator { get; }

    public bool AccessModesEnabled { get; }

    public HubEditing HubEditing { get; }

    /// <summary>
    /// Passed raw to the hub plan; Decide normalizes it only to report the limit on a LimitReached
    /// refusal.
    /// </summary>
    public int MaxHubs { get; }
}

/// One thing to change on the host's world.  The game applies the list, never deciding more.
public sealed class PortalWrite
{
    /// <summary>
    /// Every field left null leaves the portal's value alone, so the tag fields default to null.
    /// </summary>
    internal PortalWrite(PortalId portal, AccessMode? mode, long? owner, string? hub, string? tag = null,
        string? tagAuthor = null)
    {
        Portal = portal;
        Mode = mode;
        Owner = owner;
        Hub = hub;
        Tag = tag;
        TagAuthor = tagAuthor;
    }

    public PortalId Portal { get; }

    /// <summary>Null leaves the mode alone.</summary>
    public AccessMode? Mode { get; }

    public long? Owner { get; }

    /// <summary>Null leaves the hub alone; empty clears it.</summary>
    public string? Hub { get; }

    public string? Tag { get; }

    public string? TagAuthor { get; }
}

/// What to report back and, when allowed, what to write.
public sealed class EditOutcome
{
    /// <summary>
    /// Refusals are always built with an empty write list. Only an allowed outcome carries writes.
    /// </summary>
    internal EditOutcome(EditRefusal refusal, int argument, IReadOnlyList<PortalWrite> writes)
    {
        Refusal = refusal;
        Argument = argument;
        Writes = writes;
    }

    public EditRefusal Refusal { get; }

    /// The hub limit in force when that is what refused.  Otherwise zero.
    public int Argument { get; }

    public IReadOnlyList<PortalWrite> Writes { get; }

    /// <summary>
    /// Depends on the refusal alone. An allowed outcome can still have no writes, for example
    /// ClearHub on a portal that is not a hub.
    /// </summary>
    public bool Allowed => Refusal == EditRefusal.None;
}
