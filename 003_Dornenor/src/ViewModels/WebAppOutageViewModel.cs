using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Shown when the web app of the user's variant can't be reached; Retry launches it again.
    /// </summary>
    [Route(typeof(WebAppOutageRouteKey), InstanceType.Transient)]
    public class WebAppOutageViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : FailureMessageViewModel<WebAppOutageRouteKey>(dispatcher, lifecycleLogger, windowService, "WebAppOutage")
    {
        protected override IPageRouteKey RetryRouteKey => new AppInitRouteKey(new MainAppLauncherRouteKey());

        protected override string DescriptionKey => $"{PageRouteKey.Variant}Description";
    }
}
