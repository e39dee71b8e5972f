namespace Dornenor.Contracts.ViewModels;

/// <summary>
/// A view model; it is disposed when its view leaves the screen.
/// </summary>
public interface IViewModel : IDisposable
{
}
