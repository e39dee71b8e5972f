namespace Dornenor.Contracts.Entities;

/// <summary>
/// Something the editor can open by its path.
/// </summary>
public interface IOpenable
{
    string Path { get; }
}
