/*
 * Lists when return-to-hub applies: always, unpaired only, or off.
 */
namespace ZalraRia.Threshold.Config;

public enum ReturnToHubMode
{
    Always = 0,
    UnpairedOnly = 1,
    Off = 2,
}
