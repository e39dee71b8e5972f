namespace Dornenor.Contracts.Serializers;

/// <summary>
/// Marks a type that the Serializer reads and writes by its JSON discriminator.
/// </summary>
public interface ISerializable
{
}
