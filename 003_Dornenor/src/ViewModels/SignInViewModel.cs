/*
 * Drives the sign-in page. Prepare reads the stored current user and either sends an already
 * signed-in user to app init or readies the page. Initialize then shows a carried-over error and
 * may start a system-account sign-in on its own. SignIn registers handlers on the dispatcher for
 * SignedIn, SignInCanceled and SignInFailed, then dispatches a SignIn message; the first result to
 * arrive removes all three through UnsubscribeAll. The handlers share ActionsToUnsubscribe under a
 * lock, and Dispose empties it so no handler outlives the page.
 */
using System.Net;
using System.Net.Http;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Windows.ApplicationModel.Resources.Core;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Entities;
using Dornenor.Contracts.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels;

[Route(typeof(SignInRouteKey), InstanceType.Transient)]
public partial class SignInViewModel : NavigatableViewModel, IPageViewModel
{
    /// <summary>
    /// Assigned only in Prepare from the stored settings; Initialize reads it, so Prepare must run
    /// first.
    /// </summary>
    private    User          InitialUser;
    /// <summary>
    /// The SignIn subtree of MainResourceMap, used for page text and error messages.
    /// </summary>
    private    ResourceMap   ResourceMap     { get; }
    /// <summary>
    /// The Resources/Dornenor subtree; apart from deriving ResourceMap, it is read directly only
    /// for AppName.
    /// </summary>
    private    ResourceMap   MainResourceMap { get; }

    [ObservableProperty]
    private    bool          isSigningIn = false;
    [ObservableProperty]
    private    bool          isErrorMessageVisible = false;
    [ObservableProperty]
    private    string        errorLabelTitle;
    [ObservableProperty]
    private    string        errorLabelDescription;
    /// <summary>
    /// Cleared in the constructor when group policy disables consumer sign-in, which also hides the
    /// details link.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DetailsLinkVisible))]
    private    bool          detailsEnabled = true;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DetailsLinkVisible))]
    private    bool          detailsExpanded = false;
    /// <summary>
    /// True only while details are allowed and still collapsed; for example, enabled but expanded
    /// gives false. Both backing fields raise change notifications for this property.
    /// </summary>
    public     bool          DetailsLinkVisible => DetailsEnabled && !DetailsExpanded;
    private    AppState      AppState        { get; }
    private    GroupPolicy   GroupPolicy     { get; }

    /// <summary>
    /// Set in Prepare from the validated route key.
    /// </summary>
    public        IPageRouteKey         RouteKey                   { get; private set; }
    public        string                AppName                    => MainResourceMap.GetValue("AppName").ValueAsString;
    public        string                Subtitle                   => ResourceMap.GetValue("Subtitle").ValueAsString;
    public        string                SignInButtonText           => ResourceMap.GetValue("SignInButtonText").ValueAsString;
    /// <summary>
    /// Fixed at construction because its text depends on group policy; the other strings are looked
    /// up again on each read.
    /// </summary>
    public        string                SignInDescription          { get; }
    public        string                TermsLinkText              => ResourceMap.GetValue("TermsLinkText").ValueAsString;
    public        string                PrivacyPolicyLinkText      => ResourceMap.GetValue("PrivacyPolicyLinkText").ValueAsString;
    public        string                ConsumerHealthPrivacyPolicyLinkText
                                                                   => ResourceMap.GetValue("ConsumerHealthPrivacyPolicyLinkText").ValueAsString;
    public        string                SignInHelpLinkText         => ResourceMap.GetValue("SignInHelpLinkText").ValueAsString;
    public        string                SigningInLabelText         => ResourceMap.GetValue("SigningInLabelText").ValueAsString;
    public        string                OtherLoginsDetailsSummary  => ResourceMap.GetValue("OtherLoginsDetails/Summary").ValueAsString;
    public        string                OtherLoginsDetailsTitle    => ResourceMap.GetValue("OtherLoginsDetails/Title").ValueAsString;
    public        string                OtherLoginsDetailsDescription
                                                                   => ResourceMap.GetValue("OtherLoginsDetails/Description").ValueAsString;
    public        string                OtherLoginsDetailsPrimaryButtonText
                                                                   => ResourceMap.GetValue("OtherLoginsDetails/PrimaryButtonText").ValueAsString;
    public        string                OtherLoginsDetailsPrimaryButtonTextAriaLabel
                                                                   => ResourceMap.GetValue("OtherLoginsDetails/PrimaryButtonTextAriaLabel").ValueAsString;
    /// <summary>
    /// Starts sign-in without awaiting it; the outcome arrives later through the handlers that
    /// SignIn registers.
    /// </summary>
    public        ICommand              SignInCommand              => new RelayCommand(() => { SignIn().ConfigureAwait(false); });
    public        ICommand              LaunchExternalLinkCommand  => new RelayCommand<Uri?>(LaunchExternalLink);
    public        ICommand              LaunchConsumerCommand      => new RelayCommand(() => { LaunchExternalLink(AppConfiguration.ConsumerAppUrl); });
    public        ICommand              ToggleOtherLoginsDetailsCommand
                                                                   => new RelayCommand(ToggleOtherLoginsDetails);
    /// <summary>
    /// Holds the unsubscribe actions that Dispatcher.Register returns for the pending sign-in
    /// handlers. SignIn and UnsubscribeAll both lock the list itself before touching it.
    /// </summary>
    private       List<Action>          ActionsToUnsubscribe       { get; } = new ();
    /// <summary>
    /// False while an automatic system-account sign-in is running; the cancel and failure handlers
    /// set it back to true.
    /// </summary>
    protected sealed override bool      Interactable               => interactable;
                  bool                  interactable               = true;

    public SignInViewModel(IScopedDispatcher dispatcher, AppState appState, GroupPolicy groupPolicy, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : base(dispatcher, lifecycleLogger, windowService)
    {
        MainResourceMap  = ResourceManager.Current.MainResourceMap.GetSubtree(@"Resources/Dornenor");
        ResourceMap      = MainResourceMap.GetSubtree("SignIn");
        AppState         = appState;
        GroupPolicy      = groupPolicy;
        SignInDescription = ResourceMap.GetValue("SignInDescription").ValueAsString;
        // When consumer sign-in is disabled, show the commercial-only description and turn off the
        // other-logins details.
        if (!GroupPolicy.ConsumerEnabled)
        {
            SignInDescription = ResourceMap.GetValue("SignInDescriptionCommercialOnly").ValueAsString;
            DetailsEnabled = false;
        }
    }

    public override void Initialize()
    {
        // If the page was already shown in this app state and errors aren't muted, the generic
        // sign-in failure message is shown at once.
        if (AppState.IsSignInScreenShown && !AppState.MuteErrorOnSignInScreen)
        {
            ErrorLabelTitle = ResourceMap.GetValue("SignInFailedErrorTitle").ValueAsString;
            ErrorLabelDescription = ResourceMap.GetValue("SignInFailedErrorMessage").ValueAsString;
            IsErrorMessageVisible = true;
        }
        // Marks the page as shown and resets the mute, so the next showing reports an error unless
        // it is muted again.
        AppState.IsSignInScreenShown = true;
        AppState.MuteErrorOnSignInScreen = false;

        // Automatic sign-in with the system account; Prepare already made the page
        // non-interactable for this case.
        if (InitialUser.DefaultToSystemAccount)
        {
            SignIn(defaultToSystemAccount: true).ConfigureAwait(false);
        }
    }

    public override bool Prepare(object key)
    {
        if (key is not SignInRouteKey routeKey)
        {
            throw new ArgumentException("Unexpected route key", nameof(key));
        }

        RouteKey = routeKey;

        // Any user type other than None counts as signed in: navigate to app init and return false
        // so this page is not used.
        InitialUser = UserSettings.Values.CurrentUser;
        if (InitialUser.Type != UserType.None)
        {
            Dispatcher.Dispatch(new NavigateToPage(new AppInitRouteKey(new MainAppLauncherRouteKey()))).ConfigureAwait(false);

            return false;
        }

        // Blocks interaction until the automatic sign-in started in Initialize ends in cancel or
        // failure.
        if (InitialUser.DefaultToSystemAccount)
        {
            interactable = false;
        }

        return true;
    }

    protected override void Dispose(bool cleanManagedResources)
    {
        // Only the managed path unregisters the dispatcher handlers.
        if (!cleanManagedResources)
        {
            return;
        }

        UnsubscribeAll();
    }

    private async Task SignIn(bool defaultToSystemAccount = false)
    {
        // Resets the UI state first, so a retry hides the previous error while the new attempt
        // runs.
        IsSigningIn = true;
        IsErrorMessageVisible = false;
        // The handlers are registered before the SignIn message is dispatched, so a result is
        // caught even if it arrives during the dispatch.
        lock (ActionsToUnsubscribe)
        {
            ActionsToUnsubscribe.Add(
                Dispatcher.Register(
                    async (SignedIn result, IScopedDispatcher dispatcher) =>
                    {
                        // Each handler first removes all three registrations, so only the first
                        // result is acted on.
                        UnsubscribeAll();

                        await dispatcher.Dispatch(new NavigateToPage(new AppInitRouteKey(new MainAppLauncherRouteKey()))).ConfigureAwait(false);
                    }
                )
            );

            ActionsToUnsubscribe.Add(
                Dispatcher.Register(
                    (SignInCanceled _, IScopedDispatcher dispatcher) =>
                    {
                        UnsubscribeAll();

                        IsSigningIn = false;
                        // Only the automatic path had interaction blocked; it is restored before
                        // ComponentLoaded is called.
                        if (defaultToSystemAccount)
                        {
                            interactable = true;
                            ComponentLoaded();
                        }
                    }
                )
            );

            ActionsToUnsubscribe.Add(
                Dispatcher.Register(
                    (SignInFailed error, IScopedDispatcher dispatcher) =>
                    {
                        UnsubscribeAll();

                        IsSigningIn = false;

                        // HttpRequestException and WebException get the no-network text; any other
                        // exception, or a null one, gets the generic failure text.
                        if (error.Exception is HttpRequestException or WebException)
                        {
                            ErrorLabelTitle = ResourceMap.GetValue("NoNetworkErrorTitle").ValueAsString;
                            ErrorLabelDescription = ResourceMap.GetValue("NoNetworkErrorMessage").ValueAsString;
                        }
                        else
                        {
                            ErrorLabelTitle = ResourceMap.GetValue("SignInFailedErrorTitle").ValueAsString;
                            ErrorLabelDescription = ResourceMap.GetValue("SignInFailedErrorMessage").ValueAsString;
                        }
                        IsErrorMessageVisible = true;

                        if (defaultToSystemAccount)
                        {
                            interactable = true;
                            ComponentLoaded();
                        }
                    }
                )
            );
        }

        // The flag is false for a button press and true for the automatic path started by
        // Initialize.
        var signInMessage = new SignIn(new User(defaultToSystemAccount));
        await Dispatcher.Dispatch(signInMessage).ConfigureAwait(false);
    }

    private async void LaunchExternalLink(Uri? uri)
    {
        // Async void, so the command returns before the LaunchUri dispatch completes.
        await Dispatcher.Dispatch(new LaunchUri(uri!)).ConfigureAwait(false);
    }

    private void ToggleOtherLoginsDetails()
    {
        DetailsExpanded = !DetailsExpanded;
    }

    private void UnsubscribeAll()
    {
        // Invokes every stored unsubscribe action and then empties the list, so a later call, such
        // as from Dispose after a result handler, does nothing.
        lock (ActionsToUnsubscribe)
        {
            foreach (var unsubscribe in ActionsToUnsubscribe)
            {
                unsubscribe.Invoke();
            }

            ActionsToUnsubscribe.Clear();
        }
    }
}
