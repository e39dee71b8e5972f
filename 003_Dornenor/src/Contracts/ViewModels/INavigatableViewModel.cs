using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Contracts.ViewModels;

/// <summary>
/// A view model the router navigates to: it is scoped, prepared with its route key, then
/// initialized.
/// </summary>
public interface INavigatableViewModel : IViewModel
{
    void SetScope(IDispatchable scope);

    bool Prepare(object key);

    void Initialize();
}
