// Stand-in for the game's platform layer (Splatform): only the members this plug-in calls.
namespace Splatform
{
    /// <summary>The platform the game was started from; the host sets it.</summary>
    public static class PlatformManager
    {
        public static IDistributionPlatform DistributionPlatform { get; set; }
    }

    public interface IDistributionPlatform
    {
        IUser LocalUser { get; }
    }

    public interface IUser
    {
        PlatformUserID PlatformUserID { get; }
    }

    /// <summary>A user's id on a platform, written "Platform_id".</summary>
    public readonly struct PlatformUserID
    {
        private readonly string platform;
        private readonly string userID;

        public PlatformUserID(string platform, string userID)
        {
            this.platform = platform;
            this.userID = userID;
        }

        public override string ToString() => platform + "_" + userID;
    }
}
