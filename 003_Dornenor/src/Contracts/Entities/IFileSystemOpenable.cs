namespace Dornenor.Contracts.Entities;

/// <summary>
/// A file on a local or network file system.
/// </summary>
public interface IFileSystemOpenable : IOpenable
{
}
