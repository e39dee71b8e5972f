/*
 * Tags a class with a discriminator string that is fixed at construction and exposed read-only.
 */
using System;

namespace Dornenor.Serializers.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public sealed class JsonDiscriminatorAttribute(string discriminator) : Attribute
{
    public string Discriminator { get; } = discriminator;
}
