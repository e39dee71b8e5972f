/*
 * Shows a loader page during sign-out that waits until the stored user's session and ECS data are
 * refreshed, then navigates to sign-in. Prepare skips the page and navigates at once when both are
 * already up to date. Otherwise Initialize refreshes the session without signing out on failure,
 * refreshes ECS with a timeout of 5000, and then calls Proceed.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels;

[Route(typeof(SignOutRouteKey), InstanceType.Transient)]
public class SignOutViewModel : LoaderViewModel
{
    private ECSService ECSService { get; }
    private UserSessionRefreshScheduler UserSessionRefreshScheduler { get; }
    /// <summary>
    /// The page only shows progress and never accepts input.
    /// </summary>
    protected sealed override bool Interactable => false;

    public SignOutViewModel(IScopedDispatcher dispatcher, ECSService ecsService, UserSessionRefreshScheduler userSessionRefreshScheduler, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : base(dispatcher, lifecycleLogger, windowService)
    {
        ECSService = ecsService;
        UserSessionRefreshScheduler = userSessionRefreshScheduler;
    }

    public override async void Initialize()
    {
        // The session refresh runs first, then the ECS refresh; Proceed runs only after both
        // awaits return.
        await UserSessionRefreshScheduler.Schedule(signOutWhenFailed: false).ConfigureAwait(false);
        await ECSService.Refresh(timeout: 5000).ConfigureAwait(false);

        Proceed();
    }


    public override bool Prepare(object key)
    {
        if (key is not SignOutRouteKey routeKey)
        {
            throw new ArgumentException("Unexpected route key", nameof(key));
        }
        RouteKey = routeKey;

        var user = UserSettings.Values.CurrentUser;
        // Both checks must pass. If either is stale, Prepare returns true so the page loads and
        // Initialize performs the refreshes.
        if (IsUserSessionReady(user) && IsECSReady(user))
        {
            Proceed();
            return false;
        }

        return true;
    }

    protected async void Proceed()
    {
        await Dispatcher.Dispatch(new NavigateToPage(new SignInRouteKey())).ConfigureAwait(false);
    }

    protected override void Dispose(bool cleanManagedResources)
    {
    }

    private static bool IsUserSessionReady(User user)
    {
        return UserSessionRefreshScheduler.IsSessionUpdated(user);
    }

    private bool IsECSReady(User user)
    {
        return ECSService.IsUpdated(user);
    }
}
