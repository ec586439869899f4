/*
 * Picker sort orders: by name or by distance.
 */
namespace ZalraRia.Threshold.Config;

public enum SortOrder
{
    Name = 0,
    Distance = 1,
}
