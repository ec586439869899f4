// Stand-in for the Crucible framework's product registration (ZalraRia.Cyribex.Crucible): only the members this plug-in calls.
using System;
using System.Collections.Generic;

namespace ZalraRia.Cyribex.Crucible
{
    public enum MultiplayerPolicy
    {
        Required,
        Optional,
    }

    /// <summary>What a product tells the framework about itself.</summary>
    public sealed record ProductMetadata(string Guid, string Name, Version Version, Version Protocol,
        Version MinimumProtocol, MultiplayerPolicy Policy, string Family);

    /// <summary>A product's place in the framework, until it is disposed.</summary>
    public sealed class ProductRegistration : IDisposable
    {
        private readonly Dictionary<string, ProductRegistration> products;

        internal ProductRegistration(ProductMetadata metadata, Dictionary<string, ProductRegistration> products)
        {
            Metadata = metadata;
            this.products = products;
        }

        public ProductMetadata Metadata { get; }
        public bool IsActive { get; private set; } = true;

        public void Dispose()
        {
            if (!IsActive)
                return;
            IsActive = false;
            products.Remove(Metadata.Guid);
        }
    }

    /// <summary>The framework's services for one start: products, operations, settings, step-aside, conversions.</summary>
    public sealed class CrucibleServices
    {
        private readonly Dictionary<string, ProductRegistration> products =
            new Dictionary<string, ProductRegistration>(StringComparer.Ordinal);

        public OperationRegistry Operations { get; } = new OperationRegistry();
        public StepAsideRegistry StepAside { get; } = new StepAsideRegistry();
        internal ConfigBindings Bindings { get; } = new ConfigBindings();
        internal BlockedOptionsRegistry Blocked { get; } = new BlockedOptionsRegistry();
        internal ConversionRegistry Conversions { get; } = new ConversionRegistry();

        public ProductRegistration Register(ProductMetadata metadata)
        {
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));
            if (products.ContainsKey(metadata.Guid))
                throw new InvalidOperationException(metadata.Guid + " is already registered.");
            ProductRegistration registration = new ProductRegistration(metadata, products);
            products.Add(metadata.Guid, registration);
            return registration;
        }

        /// <summary>The live registration of a product, or null.</summary>
        internal ProductRegistration Product(string guid)
        {
            ProductRegistration registration;
            return guid != null && products.TryGetValue(guid, out registration) ? registration : null;
        }
    }
}
