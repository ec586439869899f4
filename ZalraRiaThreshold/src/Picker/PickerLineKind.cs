/*
 * Lists picker line kinds: a header or a portal.
 */
namespace ZalraRia.Threshold.Picker;

public enum PickerLineKind
{
    Header = 0,
    Portal = 1,
}
