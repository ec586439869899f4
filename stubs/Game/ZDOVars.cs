// Stand-in for the game's ZDOVars (global namespace): only the members this plug-in calls.
// The hashed names of the values the game keeps on its objects.
public static class ZDOVars
{
    public static readonly int s_tag = "tag".GetStableHashCode();
    public static readonly int s_tagauthor = "tagauthor".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_user = "user".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
}
