/*
 * Lists session kinds, from single player to remote client.
 */
namespace ZalraRia.Threshold.Config;

public enum SessionKind
{
    SinglePlayer = 0,
    Host = 1,
    DedicatedServer = 2,
    RemoteClient = 3,
}
