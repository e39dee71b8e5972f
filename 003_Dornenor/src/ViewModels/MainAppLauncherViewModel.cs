/*
 * A non-interactive app-initialization step that chooses the main route for the current user and
 * asks the dispatcher to navigate to it; consumer users are signed out instead when group policy
 * disables consumer support. Before navigating, it registers for MainAppLaunched, and that handler
 * drops its registrations and dispatches UnmountPage. Registrations are also released on dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Windows.ApplicationModel.Resources.Core;

namespace Dornenor.ViewModels;

[Route(typeof(RouteKeys.MainAppLauncherRouteKey), InstanceType.Transient)]
public class MainAppLauncherViewModel : AppInitStepViewModel
{
    private GroupPolicy GroupPolicy { get; }
    private ResourceMap ResourceMap { get; }
    /// <summary>
    /// Set by Initialize and never reset here, so once launching starts, Prepare refuses every
    /// later key.
    /// </summary>
    private bool Launching { get; set; }
    /// <summary>
    /// Holds the unsubscribe actions returned by Dispatcher.Register; every access locks on the
    /// list itself.
    /// </summary>
    private List<Action> Unsubscribes { get; } = new();

    protected sealed override bool Interactable => false;
    public override string Description
    {
        // Read from the MainAppLauncher resource subtree on each get; assignments are ignored.
        get => ResourceMap.GetValue("Subtitle").ValueAsString;
        protected set { }
    }

    public MainAppLauncherViewModel(IScopedDispatcher dispatcher, GroupPolicy groupPolicy, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
    {
        this.GroupPolicy = groupPolicy;
        this.ResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/MainAppLauncher");
    }

    public override bool Prepare(object key)
    {
        if (this.Launching) { return false; }
        return true;
    }

    /// <summary>
    /// Being async void, callers cannot await completion or observe exceptions from the dispatches.
    /// </summary>
    public override async void Initialize()
    {
        this.Launching = true;

        var currentUser = UserSettings.Values.CurrentUser;
        var consumerEnabled = this.GroupPolicy.ConsumerEnabled;

        NavigateToUnderlay msg;
        // HasFlag means a type combining Consumer with other flags still takes the consumer path.
        if (currentUser.Type.HasFlag(UserType.Consumer))
        {
            if (!consumerEnabled)
            {
                // we don't support consumer, sign out the user
                await this.Dispatcher.Dispatch(new Messages.SignOut(false)).ConfigureAwait(false);
                return;
            }

            msg = new NavigateToUnderlay(new RouteKeys.ConsumerMainRouteKey(currentUser));
        }
        else
        {
            msg = new NavigateToUnderlay(new RouteKeys.CommercialMainRouteKey(currentUser));
        }

        // Registering before dispatching navigation ensures a MainAppLaunched sent during that
        // navigation is handled.
        lock (this.Unsubscribes)
        {
            this.Unsubscribes.Add(this.Dispatcher.Register<Messages.MainAppLaunched>(this.HandleMainAppLaunched));
        }

        // send messages to navigate
        await this.Dispatcher.Dispatch(msg).ConfigureAwait(false);
    }

    protected override void Dispose(bool cleanManagedResources)
    {
        if(!cleanManagedResources)
        {
            return;
        }

        this.CleanUpSubscriptions();
    }

    private async Task HandleMainAppLaunched(Messages.MainAppLaunched msg, IScopedDispatcher dispatcher)
    {
        this.CleanUpSubscriptions();

        // Tell the App Init Host to close
        await dispatcher.Dispatch(new Messages.UnmountPage()).ConfigureAwait(false);
    }

    private void CleanUpSubscriptions()
    {
        lock (this.Unsubscribes)
        {
            foreach (var unsub in this.Unsubscribes)
            {
                unsub();
            }
            // Clearing makes a second call, such as Dispose after the handler, do nothing.
            this.Unsubscribes.Clear();
        }
    }
}
