/*
 * Lists the sides where a map label can sit.
 */
namespace ZalraRia.Threshold.Map;

public enum LabelSide
{
    Below = 0,
    Above = 1,
    Left = 2,
    Right = 3,
}
