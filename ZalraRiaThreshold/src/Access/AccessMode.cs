/*
 * Access levels a portal can hold: Public, Private and Admin.
 */
namespace ZalraRia.Threshold.Access;

public enum AccessMode
{
    Public = 0,
    Private = 1,
    Admin = 2,
}
