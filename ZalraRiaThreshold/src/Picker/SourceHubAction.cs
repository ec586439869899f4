/*
 * Lists hub actions offered on the source portal.
 */
namespace ZalraRia.Threshold.Picker;

public enum SourceHubAction
{
    None = 0,
    SetHub = 1,
    ClearHub = 2,
}
