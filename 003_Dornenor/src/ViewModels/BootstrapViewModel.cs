/*
 * Runs the startup step: it schedules the user-session refresh, refreshes remote configuration
 * within a time limit, and then navigates either to the app-update page or to a network-failure
 * page. It is a non-interactive loader page registered as a singleton for its route key, so the
 * same instance serves every navigation to that key.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Dispatchers.Strategies;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    [Route(typeof(BootstrapRouteKey), InstanceType.Singleton)]
    public class BootstrapViewModel(
        IScopedDispatcher dispatcher,
        ECSService ecsService,
        UserSessionRefreshScheduler userSessionRefreshScheduler,
        AppLifecycleLogger lifecycleLogger,
        WindowService windowService) : LoaderViewModel(dispatcher, lifecycleLogger, windowService)
    {
        private ECSService ECSService { get; } = ecsService;

        private UserSessionRefreshScheduler UserSessionRefreshScheduler { get; } = userSessionRefreshScheduler;

        protected sealed override bool Interactable => false;

        public override async void Initialize()
        {
            // The scheduling call is awaited before the configuration refresh starts. The false
            // argument is passed to the scheduler as is.
            await UserSessionRefreshScheduler.Schedule(false).ConfigureAwait(false);

            // Gives the refresh 5000 ms; on failure the error page carries
            // a new bootstrap key so a retry can come back to this step.
            if (!await ECSService.Refresh(5000).ConfigureAwait(false))
            {
                await Dispatcher.Dispatch(new NavigateToPage(new NetworkConnectionFailedRouteKey(new BootstrapRouteKey()))).ConfigureAwait(false);
                return;
            }

            // This line is reached only when the refresh reported success. Proceed starts the
            // navigation without this method waiting for it.
            Proceed();
        }

        public override bool Prepare(object key)
        {
            // Prepare accepts only a BootstrapRouteKey and always returns true, so the page is
            // always shown once the key type matches.
            if (key is not BootstrapRouteKey routeKey)
            {
                throw new ArgumentException("Unexpected route key type.", nameof(key));
            }

            RouteKey = routeKey;
            return true;
        }

        /// <summary>
        /// It is protected so that derived loaders can reuse the hand-off to the app-update step.
        /// </summary>
        protected async void Proceed()
        {
            await Dispatcher.Dispatch(new NavigateToPage(new AppUpdateRouteKey())).ConfigureAwait(false);
        }

        /// <summary>
        /// There is nothing to release, and this override does not call the base implementation.
        /// </summary>
        protected override void Dispose(bool cleanManagedResources)
        {
        }
    }
}
