namespace Dornenor.Serializers.Attributes
{
    /// <summary>
    /// Specifies the base type of a JSON object, which is used for polymorphic serialization and deserialization. 
    /// This attribute is typically applied to interfaces or abstract classes to indicate that the specified discriminator key 
    /// should be used to differentiate between derived types when serializing to or deserializing from JSON.
    /// </summary>
    /// <remarks>The <see cref="JsonBaseTypeAttribute"/> is a custom attribute that allows developers to define
    /// a discriminator key for polymorphic JSON handling. This is particularly useful when working with interfaces or abstract
    /// base classes that have multiple derived implementations, enabling the correct type resolution during serialization
    /// and deserialization.</remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class JsonBaseTypeAttribute : Attribute
    {
        /// <summary>
        /// The discriminator key to be used when serializing/deserializing JSON.
        /// </summary>
        public string DiscriminatorKey { get; }

        /// <summary>
        /// JsonBaseTypeAttribute constructor
        /// </summary>
        /// <param name="discriminatorKey">The discriminator key.</param>
        public JsonBaseTypeAttribute(string discriminatorKey)
        {
            // The key is stored exactly as given, with no null or empty check. It names the JSON
            // property that carries the type discriminator, so it should match the key used for
            // the same base type in the polymorphism configuration, such as "type"; a different
            // key would write or look for the discriminator under another property name.
            DiscriminatorKey = discriminatorKey;
        }
    }
}
