using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Shown when no usable WebView2 runtime is installed; Retry runs the dependencies installer
    /// again.
    /// </summary>
    [Route(typeof(WebView2RuntimeNotFoundRouteKey), InstanceType.Transient)]
    public class WebView2RuntimeNotFoundViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : FailureMessageViewModel<WebView2RuntimeNotFoundRouteKey>(dispatcher, lifecycleLogger, windowService, "WebView2RuntimeNotFound")
    {
        protected override IPageRouteKey RetryRouteKey => new AppInitRouteKey();
    }
}
