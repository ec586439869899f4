/*
 * Who may edit hubs: anyone, the creator or an admin, or admins only.
 */
namespace ZalraRia.Threshold.Config;

public enum HubEditing
{
    Anyone = 0,
    CreatorOrAdmin = 1,
    AdminOnly = 2,
}
