/*
 * Runs a non-interactive sign-in step. Initialize registers handlers for four outcome messages,
 * then dispatches a SignIn request. The first outcome to arrive removes every handler and
 * navigates: SignedIn goes on to the main app launcher inside app init, and the other three go
 * back to the sign-in page. Dispose removes the handlers through the same shared list of
 * unsubscribe actions.
 */
using Windows.ApplicationModel.Resources.Core;
using CommunityToolkit.Mvvm.Messaging;
using Dornenor.Contracts.Dispatchers;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Windows.AppLifecycle;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.Entities;
using Dornenor.ViewModels.Attributes;
using Dornenor.Messages;
using Dornenor.Loggers;
using Dornenor.Services;

namespace Dornenor.ViewModels;

[Route(typeof(AutoSignInRouteKey), InstanceType.Transient)]
public class AutoSignInViewModel : AppInitStepViewModel
{
    private ResourceMap ResourceMap { get; }
    /// <summary>
    /// Unsubscribe delegates returned by Dispatcher.Register. The list also serves as the lock for
    /// registering and draining.
    /// </summary>
    private List<Action> ActionsToUnsubscribe { get; } = [];

    public AutoSignInViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : base(dispatcher, lifecycleLogger, windowService)
    {
        ResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/SignIn");
    }

    protected override bool Interactable => false;

    [AllowNull]
    public override string Description
    {
        // Always read from resources. The empty setter ignores assignments, so the text cannot be
        // overridden.
        get => ResourceMap.GetValue("AutoSignInLoadingMessage").ValueAsString;
        protected set { }
    }

    public override void Initialize()
    {
        AutoSignIn();
    }

    public override bool Prepare(object? key)
    {
        if (key is not AutoSignInRouteKey)
        {
            // Any key other than AutoSignInRouteKey, null included, throws.
            throw new NotImplementedException();
        }

        return true;
    }

    private void AutoSignIn()
    {
        var backToSignIn = new NavigateToPage(new SignInRouteKey(false));

        // Handlers are registered before the SignIn dispatch below, so an outcome raised during
        // that dispatch is still handled.
        lock (ActionsToUnsubscribe)
        {
            ActionsToUnsubscribe.Add(Dispatcher.Register<SignedIn>((_, dispatcher) =>
            {
                UnsubscribeAll();
                dispatcher.Dispatch(new NavigateToPage(new AppInitRouteKey(new MainAppLauncherRouteKey())));
            }));
            ActionsToUnsubscribe.Add(Dispatcher.Register<SignInCanceled>((_, dispatcher) =>
            {
                UnsubscribeAll();
                dispatcher.Dispatch(backToSignIn);
            }));
            ActionsToUnsubscribe.Add(Dispatcher.Register<SignInFailed>((_, dispatcher) =>
            {
                UnsubscribeAll();
                dispatcher.Dispatch(backToSignIn);
            }));
            ActionsToUnsubscribe.Add(Dispatcher.Register<AutoSignInDisabled>((_, dispatcher) =>
            {
                UnsubscribeAll();
                dispatcher.Dispatch(backToSignIn);
            }));
        }

        Dispatcher.Dispatch(new SignIn(new User(true)));
    }

    private void UnsubscribeAll()
    {
        lock (ActionsToUnsubscribe)
        {
            foreach (var action in ActionsToUnsubscribe)
            {
                action();
            }
            // Clearing makes later calls, such as Dispose after an outcome, invoke nothing.
            ActionsToUnsubscribe.Clear();
        }
    }


    protected override void Dispose(bool cleanManagedResources)
    {
        // Handlers are removed only when disposing managed resources.
        if (!cleanManagedResources) return;

        UnsubscribeAll();
    }
}
