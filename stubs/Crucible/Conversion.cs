// Stand-in for the Crucible framework's configuration conversions (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible
{
    /// <summary>
    /// A product's import from another plug-in's settings: whether it can preview, the preview
    /// document, and the apply that takes that document, the chosen items and whether to back up.
    /// </summary>
    public sealed record ConversionRegistration(string Id, string ProductGuid, string SourceGuid, string SourceName,
        Func<bool> CanPreview, Func<object> Preview, Func<object, IReadOnlySet<string>, bool, object> Apply);

    /// <summary>A configuration file a conversion writes into.</summary>
    public interface IValidatedConversionTarget
    {
        void Validate(IReadOnlyDictionary<string, object> settings);
        string Backup();
        void WriteAtomic(IReadOnlyDictionary<string, object> settings);
    }

    internal sealed class ConversionRegistry
    {
        private readonly Dictionary<string, ConversionRegistration> registered =
            new Dictionary<string, ConversionRegistration>(StringComparer.Ordinal);

        internal IDisposable Add(ConversionRegistration registration) => Disposal.Keep(registered, registration.Id, registration);

        internal ConversionRegistration Find(string id)
        {
            ConversionRegistration registration;
            if (id == null || !registered.TryGetValue(id, out registration))
                throw new InvalidOperationException("No conversion " + id + " is registered.");
            return registration;
        }

    }

    public static class CyribexConversion
    {
        public static IDisposable Register(ConversionRegistration registration)
            => Plugin.Services.Conversions.Add(registration ?? throw new ArgumentNullException(nameof(registration)));

        /// <summary>The checked writer for a configuration file.</summary>
        public static object Target(ConfigFile file) => new ConfigConversionTarget(file);

        /// <summary>
        /// What the converter screen does on Preview: only when the conversion says it can, it
        /// asks for the document it then shows.
        /// </summary>
        public static object Preview(string id)
        {
            ConversionRegistration registration = Plugin.Services.Conversions.Find(id);
            if (!registration.CanPreview())
                throw new InvalidOperationException(registration.SourceName + " cannot be previewed now.");
            return registration.Preview();
        }

        /// <summary>What the converter screen does on Apply: the shown document, every item chosen, with a backup.</summary>
        public static object Apply(string id, object document)
            => Plugin.Services.Conversions.Find(id).Apply(document, new HashSet<string>(), true);
    }
}
