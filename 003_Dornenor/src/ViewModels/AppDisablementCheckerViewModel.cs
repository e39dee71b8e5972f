/*
 * A message page that appears only when group policy has the app turned off. Prepare reads the
 * policy once; when the app is enabled, it starts navigation to the consent page and refuses to be
 * shown. Its texts and commands are rebuilt from the AppDisablementChecker resource subtree on
 * every read, and the empty setters drop anything assigned to them.
 */
using CommunityToolkit.Mvvm.Input;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using System.Windows.Input;
using Windows.ApplicationModel.Resources.Core;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The first page: where group policy turns the app off, it says so and offers Close;
    /// otherwise it is not shown and the start goes on to the consent page.
    /// </summary>
    [Route(typeof(AppDisablementCheckerRouteKey), InstanceType.Transient)]
    public class AppDisablementCheckerViewModel(IScopedDispatcher dispatcher, GroupPolicy groupPolicy, AppLifecycleLogger lifecycleLogger, WindowService windowService)
        : MessageViewModel(dispatcher, lifecycleLogger, windowService)
    {
        public override string Title { get => Resource("Title"); protected set { } }

        public override string Description { get => Resource("Description"); protected set { } }

        public override string PrimaryButtonText { get => Resource("Close"); protected set { } }

        public override string SecondaryButtonText { get => null; protected set { } }

        /// <summary>
        /// Each read makes a new command bound to Close.
        /// </summary>
        public override ICommand PrimaryCommand { get => new RelayCommand(Close); protected set { } }

        public override ICommand SecondaryCommand { get => null; protected set { } }

        protected sealed override bool Interactable => true;

        private GroupPolicy GroupPolicy { get; } = groupPolicy;

        private static string Resource(string key) => ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/AppDisablementChecker").GetValue(key).ValueAsString;

        public override bool Prepare(object key)
        {
            // The route key is stored before the policy check, so it is set whichever way Prepare
            // returns, and any other key type throws.
            RouteKey = key as AppDisablementCheckerRouteKey ?? throw new ArgumentException("Unexpected route key type.", nameof(key));

            if (GroupPolicy.DornenorEnabled)
            {
                // The navigation is started but not awaited, so Prepare returns false at once
                // while the consent page loads.
                Dispatcher.Dispatch(new NavigateToPage(new CTAConsentRouteKey())).ConfigureAwait(false);
                return false;
            }

            return true;
        }

        private async void Close()
        {
            await Dispatcher.Dispatch(new CloseApplication()).ConfigureAwait(false);
        }
    }
}
