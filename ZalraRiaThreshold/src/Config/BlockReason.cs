/*
 * Lists reasons something is blocked. None, zero, means not blocked.
 */
namespace ZalraRia.Threshold.Config;

public enum BlockReason
{
    None = 0,
    SetByServer = 1,
    VanillaServer = 2,
    ProductDisabled = 3,
    NotAdmin = 4,
    AuthorityPending = 5,
}
