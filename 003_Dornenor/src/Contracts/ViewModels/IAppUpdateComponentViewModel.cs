namespace Dornenor.Contracts.ViewModels;

/// <summary>
/// A step of the app-update page, prepared with its key and the state the page hands on.
/// </summary>
public interface IAppUpdateComponentViewModel : INavigatableViewModel
{
    bool Prepare(object key, object? state);
}
