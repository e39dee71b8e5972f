/*
 * Base class for the app's view models. It holds the WindowService, builds the public Dispose on
 * an abstract Dispose(bool) overload, finds a route key's view model type in ReflectionRegistry,
 * and sends property-change notifications through the window service.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Foundation;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.Services;

namespace Dornenor.ViewModels;

public abstract class ViewModel : ObservableObject, IViewModel
{
    protected WindowService WindowService { get; }

    protected ViewModel(WindowService windowService) => WindowService = windowService;
    
    protected abstract void Dispose(bool cleanManagedResources);
    
    public void Dispose()
    {
        // Dispose(true) lets subclasses release managed resources, and finalization is suppressed
        // afterwards.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected static (Type VMType, RouteAttribute Route) GetViewModelType(Type routeKeyType)
    {
        // Throws an ArgumentException naming the key type when no view model is registered for it.
        if(!ReflectionRegistry.AllRouteTypes.TryGetValue(routeKeyType, out var def))
        {
            throw new ArgumentException(routeKeyType.Name+" does not have a ViewModel class");
        }

        return def;
    }

    /// <summary>
    /// Change notifications are raised through WindowService.InvokeAsync, so bound UI is
    /// updated on the window's thread even when properties are set from background handlers.
    /// </summary>
    protected override async void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        await WindowService.InvokeAsync(() => base.OnPropertyChanged(e)).ConfigureAwait(false);
    }
}
