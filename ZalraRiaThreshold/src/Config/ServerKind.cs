/*
 * Lists kinds of server detected. Unknown is zero.
 */
namespace ZalraRia.Threshold.Config;

public enum ServerKind
{
    Unknown = 0,
    Vanilla = 1,
    CrucibleWithoutThreshold = 2,
    Threshold = 3,
}
