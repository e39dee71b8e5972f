namespace Dornenor.Contracts.Loggers;

/// <summary>
/// The privacy class of a logged field.
/// </summary>
[Flags]
public enum DataTag
{
    Unclassified = 0,
    SystemMetadata = 1,
    EndUserPseudonymousInformation = 2,
    OrganizationIdentifiableInformation = 4,
}
