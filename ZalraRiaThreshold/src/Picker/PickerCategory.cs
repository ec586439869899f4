/*
 * Lists picker categories, from Favorites through Admin.
 */
namespace ZalraRia.Threshold.Picker;

public enum PickerCategory
{
    Favorites = 0,
    Hubs = 1,
    Stone = 2,
    Private = 3,
    Public = 4,
    Admin = 5,
}
