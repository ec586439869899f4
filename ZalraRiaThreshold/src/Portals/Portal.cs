namespace ZalraRia.Threshold.Portals;

using System;
using ZalraRia.Threshold.Access;

/// <summary>Names one building portal by its user and its id.</summary>
public readonly struct PortalId : IEquatable<PortalId>
{
    public PortalId(long user, uint id)
    {
        User = user;
        Id = id;
    }

    /// <summary>The user part of the id.</summary>
    public long User { get; }

    /// <summary>Its id under that user.</summary>
    public uint Id { get; }

    public bool Equals(PortalId other) => User == other.User && Id == other.Id;

    public override bool Equals(object obj) => obj is PortalId other && Equals(other);

    public override int GetHashCode() => (User, Id).GetHashCode();

    /// <summary>
    /// Formats as "user:id", e.g. 7:42.
    /// </summary>
    public override string ToString() => User + ":" + Id;
}

/// <summary>One building portal on the map.</summary>
public sealed class PortalEntry
{
    public PortalEntry(PortalId id, string prefab, string tag, MapPoint position, AccessMode mode, long owner, string hubName, bool allowsAllItems, float yaw = 0f)
    {
        // Wire entries with an empty prefab are rejected by ReadEntry too, so every entry has a
        // prefab.
        if (string.IsNullOrWhiteSpace(prefab))
        {
            throw new ArgumentException("Expected a prefab name.", nameof(prefab));
        }

        if (!position.IsFinite)
        {
            throw new ArgumentException("Expected a finite position.", nameof(position));
        }

        Id = id;
        Prefab = prefab;
        Tag = tag ?? "";
        Position = position;
        // An undefined mode falls back to the enum's zero value rather than throwing.
        Mode = Enum.IsDefined(typeof(AccessMode), mode) ? mode : default;
        Owner = owner;
        // The hub name is trimmed, so a whitespace-only name leaves the portal not a hub.
        HubName = (hubName ?? "").Trim();
        AllowsAllItems = allowsAllItems;
        // A non-finite yaw becomes 0 so the portal always round-trips through the codec and the
        // version hash.
        Yaw = float.IsNaN(yaw) || float.IsInfinity(yaw) ? 0f : yaw;
    }

    /// <summary>What the listing and the chooser both need to name it.</summary>
    public PortalId Id { get; }

    /// <summary>The prefab it is.</summary>
    public string Prefab { get; }

    /// <summary>What the player typed, empty if they have not tagged it.</summary>
    public string Tag { get; }

    /// <summary>Where it stands.</summary>
    public MapPoint Position { get; }

    /// <summary>Who may arrive, always a defined mode.</summary>
    public AccessMode Mode { get; }

    /// <summary>Its owner.</summary>
    public long Owner { get; }

    /// <summary>What the picker lists it as once named a hub, empty while it is not a hub.</summary>
    public string HubName { get; }

    /// <summary>True while any item may be carried through.</summary>
    public bool AllowsAllItems { get; }

    /// <summary>Which way it faces.</summary>
    public float Yaw { get; }

    public bool IsHub => HubName.Length > 0;

    /// <summary>A blank tag counts as none.</summary>
    public bool IsTagged => Tag.Trim().Length > 0;

    /// <summary>
    /// Each With method runs the constructor again, so the same clamping and checks apply to the
    /// copy.
    /// </summary>
    public PortalEntry WithTag(string tag) => new PortalEntry(Id, Prefab, tag, Position, Mode, Owner, HubName, AllowsAllItems, Yaw);

    public PortalEntry WithMode(AccessMode mode) => new PortalEntry(Id, Prefab, Tag, Position, mode, Owner, HubName, AllowsAllItems, Yaw);

    public PortalEntry WithHub(string hubName) => new PortalEntry(Id, Prefab, Tag, Position, Mode, Owner, hubName, AllowsAllItems, Yaw);

    public override string ToString() => Prefab + " '" + Tag + "' " + Position + (IsHub ? " hub '" + HubName + "'" : "");
}
