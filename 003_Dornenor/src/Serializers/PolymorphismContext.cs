using System.Text.Json.Serialization.Metadata;

namespace Dornenor.Serializers
{
    /// <summary>
    /// Defines a context for handling polymorphic serialization of types.  
    /// This class is used to specify the base type, discriminator key, and associated derived types that should be considered during serialization and deserialization.
    /// </summary>
    /// <remarks>
    /// Polymorphism context enables working with classes that have derived types, allowing the serializer to include or ignore specific derived types as needed.
    /// </remarks>
    /// <param name="baseType">The base type context.</param>
    /// <param name="derivedTypes">The derived types.</param>
    /// <param name="discriminatorKey">The discriminator key.</param>
    public class PolymorphismContext(Type baseType, JsonDerivedType[] derivedTypes, string discriminatorKey)
    {
        /// <summary>
        /// Gets typed object of the base type.
        /// </summary>
        public Type BaseType { get; } = baseType;

        /// <summary>
        /// Gets list of derived types.
        /// </summary>
        public JsonDerivedType[] DerivedTypes { get; } = derivedTypes;

        /// <summary>
        /// Gets discriminator key of Json data.
        /// </summary>
        public string DiscriminatorKey { get; } = discriminatorKey;
    }
}
