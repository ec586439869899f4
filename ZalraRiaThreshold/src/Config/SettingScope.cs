/*
 * Lists setting scopes: local, server-authoritative, or cheat.
 */
namespace ZalraRia.Threshold.Config;

public enum SettingScope
{
    Local = 0,
    ServerAuthoritative = 1,
    Cheat = 2,
}
