// Stand-in for the Crucible framework's authority decisions (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System.Linq;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>Who owns a setting's value.</summary>
    public enum ConfigScope
    {
        Local,
        ServerAuthoritative,
        Cheat,
        Configuration,
    }

    /// <summary>Where a setting's effective value comes from.</summary>
    public enum ConfigValueSource
    {
        /// <summary>This process authors the value.</summary>
        Local,
        /// <summary>The server's synchronised value applies.</summary>
        Server,
        /// <summary>The server locks the option to its safe value.</summary>
        ServerLocked,
        /// <summary>The product is off, so the caller's fallback applies.</summary>
        Fallback,
    }

    public enum ConfigBlockReason
    {
        None,
        RequirementInactive,
        /// <summary>The framework a required product needs at both ends is missing at the other end.</summary>
        RequiredClientMissing,
        /// <summary>A required product is missing on the server.</summary>
        RequiredServerMissing,
    }

    public sealed record CyribexScopeDecision(string Product, ConfigScope Scope, ConfigValueSource Source);

    public static class CyribexAuthority
    {
        /// <summary>
        /// Whether the product is registered and active while the framework is ready, and, for a
        /// product every peer must run, whether a client's server runs the framework and the product.
        /// </summary>
        public static bool ProductActive(string product, ref ConfigBlockReason reason)
        {
            ProductRegistration registration = Plugin.IsReady ? Plugin.Services.Product(product) : null;
            if (registration == null || !registration.IsActive)
            {
                reason = ConfigBlockReason.RequirementInactive;
                return false;
            }
            if (registration.Metadata.Policy == MultiplayerPolicy.Required && Plugin.Session.ServerWithout.Length > 0)
            {
                if (Plugin.Session.ServerWithout.Contains(Plugin.Guid))
                {
                    reason = ConfigBlockReason.RequiredClientMissing;
                    return false;
                }
                if (Plugin.Session.ServerWithout.Contains(product))
                {
                    reason = ConfigBlockReason.RequiredServerMissing;
                    return false;
                }
            }
            reason = ConfigBlockReason.None;
            return true;
        }

        /// <summary>
        /// Local options and the authority's own options are local; on a client the server's
        /// value applies, and cheats are locked. With requireProduct, an inactive product falls back.
        /// </summary>
        public static CyribexScopeDecision Decide(string product, ConfigScope scope, bool requireProduct)
        {
            ConfigBlockReason reason = ConfigBlockReason.None;
            ConfigValueSource source;
            if (requireProduct && !ProductActive(product, ref reason))
                source = ConfigValueSource.Fallback;
            else if (scope == ConfigScope.Local || Plugin.Session == null || Plugin.Session.IsAuthority)
                source = ConfigValueSource.Local;
            else
                source = scope == ConfigScope.Cheat ? ConfigValueSource.ServerLocked : ConfigValueSource.Server;
            return new CyribexScopeDecision(product, scope, source);
        }
    }

    public static class CyribexHeadless
    {
        /// <summary>Whether this process may create UI; the host sets it before Start.</summary>
        public static bool AllowsUi { get; set; } = true;
    }
}
