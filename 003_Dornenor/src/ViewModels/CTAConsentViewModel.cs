/*
 * Shows a consent question about using a metered connection, with agree and reject buttons whose
 * commands dispatch the user's answer. Initialize subscribes to the confirmation message. When
 * that message arrives, the subscriptions are removed and the app either closes on rejection or
 * moves to the bootstrap step on agreement. If the stored settings already allow metered usage,
 * Prepare skips the page and goes straight to bootstrap. Every displayed string is read from a
 * localized resource subtree on each access, which is why the empty setters ignore assignments.
 */
using System.Windows.Input;
using Windows.ApplicationModel.Resources.Core;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;

namespace Dornenor.ViewModels
{
    [Route(typeof(CTAConsentRouteKey), InstanceType.Transient)]
    public class CTAConsentViewModel : MessageViewModel
    {
        public override string Title
        {
            get => ResourceMap.GetValue("Title").ValueAsString;

            protected set
            {
            }
        }

        public override string Description
        {
            // The description joins two resource strings with a newline: the metered-connection
            // explanation comes first, then the consent question.
            get => $"{ResourceMap.GetValue("MeteredConnectionDescription").ValueAsString}\n{ResourceMap.GetValue("ConsentQuestion").ValueAsString}";

            protected set
            {
            }
        }

        public override string PrimaryButtonText
        {
            get => ResourceMap.GetValue("Agree").ValueAsString;

            protected set
            {
            }
        }

        public override string SecondaryButtonText
        {
            get => ResourceMap.GetValue("Reject").ValueAsString;

            protected set
            {
            }
        }

        public override ICommand PrimaryCommand
        {
            // A new command is created on every get. The dispatch task is not awaited, so the
            // command returns before the consent has been registered.
            get => new CommunityToolkit.Mvvm.Input.RelayCommand(() => Dispatcher.Dispatch(new RegisterCTAConsent(true)).ConfigureAwait(false));

            protected set
            {
            }
        }

        public override ICommand SecondaryCommand
        {
            get => new CommunityToolkit.Mvvm.Input.RelayCommand(() => Dispatcher.Dispatch(new RegisterCTAConsent(false)).ConfigureAwait(false));

            protected set
            {
            }
        }

        private ResourceMap ResourceMap { get; }

        protected sealed override bool Interactable => true;

        /// <summary>
        /// Holds the unsubscribe delegates returned by Dispatcher.Register. Every access takes a
        /// lock on the list, because Initialize, the message handler and Dispose all touch it.
        /// </summary>
        private List<Action> Unsubscribes { get; } = [];

        public CTAConsentViewModel(
            IScopedDispatcher dispatcher,
            AppLifecycleLogger lifecycleLogger,
            WindowService windowService) : base(
            dispatcher,
            lifecycleLogger,
            windowService)
        {
            ResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/CTAConsent");
        }

        public override bool Prepare(object key)
        {
            if (key is not CTAConsentRouteKey routeKey)
            {
                throw new ArgumentException("Unexpected route key type.", nameof(key));
            }

            this.RouteKey = routeKey;

            // Returning false tells the caller not to show this page, because navigation to
            // bootstrap has already been dispatched.
            if (UserSettings.Values.IsMeteredConnectionUsageAllowed)
            {
                this.Proceed();
                return false;
            }

            return true;
        }

        public override void Initialize()
        {
            lock (Unsubscribes)
            {
                // The registration is kept only until the first CTAConsentRegistered message
                // arrives; the handler clears it.
                Unsubscribes.Add(Dispatcher.Register<CTAConsentRegistered>(HandleCTAConsentRegistered));
            }
        }

        protected override void Dispose(bool cleanManagedResources)
        {
            base.Dispose(cleanManagedResources);

            if (!cleanManagedResources)
            {
                return;
            }

            // Removing the subscriptions here covers the case where the page is disposed before
            // any answer arrives.
            this.CleanUpSubscriptions();
        }

        private async void Proceed()
        {
            await Dispatcher.Dispatch(new NavigateToPage(new ViewModels.RouteKeys.BootstrapRouteKey())).ConfigureAwait(false);
        }

        private async Task HandleCTAConsentRegistered(CTAConsentRegistered msg, IScopedDispatcher dispatcher)
        {
            // Unsubscribing first means that any later answer message is not handled by this
            // instance.
            this.CleanUpSubscriptions();

            if (!msg.Agreed)
            {
                // A rejection closes the application instead of navigating anywhere.
                await dispatcher.Dispatch(new CloseApplication()).ConfigureAwait(false);
                return;
            }

            this.Proceed();
        }

        private void CleanUpSubscriptions()
        {
            lock (Unsubscribes)
            {
                // Each delegate is invoked once and the list is then emptied, so a second call
                // does nothing more. Dispose can make that second call after the handler has
                // already run.
                foreach (var unsubscribe in Unsubscribes)
                {
                    unsubscribe();
                }

                Unsubscribes.Clear();
            }
        }
    }
}
