using System;
using System.Collections.Generic;

namespace ZalraRia.Threshold.Config;

public readonly struct SessionFacts
{
    /// <summary>
    /// Admin matters only on a remote Threshold server; Decide ignores it everywhere else.
    /// </summary>
    public SessionFacts(SessionKind kind, ServerKind server, bool admin)
    {
        Kind = kind;
        Server = server;
        Admin = admin;
    }

    public SessionKind Kind { get; }
    public ServerKind Server { get; }
    public bool Admin { get; }

    /// <summary>Whether this game's own file is what applies, so its Local values
    /// are settable and meaningful.</summary>
    public bool IsAuthority => Kind != SessionKind.RemoteClient;

    /// <summary>
    /// Single-player counts as a Threshold server with admin rights, so nothing is blocked or
    /// locked.
    /// </summary>
    public static SessionFacts SinglePlayer { get; } =
        new SessionFacts(SessionKind.SinglePlayer, ServerKind.Threshold, true);
}

/// <summary>Who may change a setting, and why a row is locked.</summary>
public static class SettingAccess
{
    public static BlockReason Decide(SettingScope scope, SessionFacts facts)
    {
        // Authority sessions and Local settings are never blocked.
        if (facts.IsAuthority || scope == SettingScope.Local) return BlockReason.None;
        // Remote servers that are unknown, vanilla or without Threshold block every non-Local
        // setting, even for admins.
        switch (facts.Server)
        {
            case ServerKind.Unknown: return BlockReason.AuthorityPending;
            case ServerKind.Vanilla: return BlockReason.VanillaServer;
            case ServerKind.CrucibleWithoutThreshold: return BlockReason.ProductDisabled;
        }
        if (facts.Admin) return BlockReason.None;
        // On a Threshold server, non-admins get NotAdmin for cheats and SetByServer for everything
        // else.
        return scope == SettingScope.Cheat ? BlockReason.NotAdmin : BlockReason.SetByServer;
    }

    /// <summary>Whether cheats are held at their safe values in this session: on a
    /// remote server that is not a Threshold server.</summary>
    public static bool CheatLocked(SessionFacts facts)
        => !facts.IsAuthority && facts.Server != ServerKind.Threshold;
}

public static class ThresholdCheats
{
    /// <summary>The value a cheat runs with: its safe value while locked, otherwise
    /// the player's normalized value.</summary>
    public static T Effective<T>(ThresholdSetting<T> setting, bool locked, T value)
    {
        // Only cheats take this path; a non-cheat would have its Safe equal to its default and
        // slip past the lock.
        if (setting == null) throw new ArgumentNullException(nameof(setting));
        if (setting.Scope != SettingScope.Cheat)
            throw new ArgumentException(setting.Id + " is not a cheat.", nameof(setting));
        return locked ? setting.Safe : setting.Normalize(value);
    }

    /// <summary>A cheat's tuning number: its default while the cheat is off,
    /// otherwise the player's normalized value.</summary>
    public static T Gated<T>(ThresholdSetting<bool> cheat, bool locked, bool enabled,
        ThresholdSetting<T> number, T value)
    {
        if (number == null) throw new ArgumentNullException(nameof(number));
        // The tuning number must be server-authoritative, and it falls back to its default
        // whenever the gating cheat is off or locked.
        if (number.Scope != SettingScope.ServerAuthoritative)
            throw new ArgumentException(
                number.Id + " must be a ServerAuthoritative number to tune a cheat.", nameof(number));
        return Effective(cheat, locked, enabled)
            ? number.Normalize(value) : number.Default;
    }

    /// <summary>Whether teleport restrictions are ignored in this session.</summary>
    public static bool IgnoreTeleportRestrictions(bool locked, bool enabled)
        => Effective(ThresholdSettings.Cheats.IgnoreTeleportRestrictions, locked, enabled);
}

/// <summary>One-time corrections to saved values, by exact old text: only
/// Threshold's own default, never a value anyone chose.</summary>
public static class ThresholdDefaultsMigration
{
    /// <summary>The saved-values schema these corrections move along with.</summary>
    public const int Schema = 1;

    /// <summary>Old text -> new text.</summary>
    public static readonly IReadOnlyList<KeyValuePair<ThresholdSetting<string>, string>>
        Changes = new[]
        {
            new KeyValuePair<ThresholdSetting<string>, string>(
                ThresholdSettings.Map.PortalPinsKey, "P")
        };

    /// <summary>The corrected text for one setting and its stored text, or null to
    /// leave it alone.</summary>
    public static string Migrate(ThresholdSetting<string> setting, string stored)
    {
        // The setting is matched by reference, not by id, so only the catalogue's own instance
        // migrates.
        if (setting == null) throw new ArgumentNullException(nameof(setting));
        foreach (var change in Changes)
            if (ReferenceEquals(change.Key, setting))
                return string.Equals(stored, change.Value, StringComparison.Ordinal)
                    ? setting.Default : null;
        return null;
    }
}
