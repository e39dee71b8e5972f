namespace Dornenor.Contracts.Entities;

/// <summary>
/// The user as the loggers see it.
/// </summary>
public interface IUser
{
    UserType Type { get; }

    string? ObjectId { get; }

    string? TenantId { get; }
}
