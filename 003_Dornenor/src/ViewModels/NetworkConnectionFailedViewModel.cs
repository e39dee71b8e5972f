/*
 * Message page shown when a network connection fails, offering Retry and Close. Prepare stores the
 * incoming route key. Retry later dispatches navigation to that key's RetryRouteKey, and Close
 * dispatches CloseApplication. All texts are read from a localized resource subtree on each
 * access, and the Route attribute registers the class for NetworkConnectionFailedRouteKey with
 * InstanceType.Transient.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.ApplicationModel.Resources.Core;

namespace Dornenor.ViewModels
{
    [Route(typeof(NetworkConnectionFailedRouteKey), InstanceType.Transient)]
    public class NetworkConnectionFailedViewModel : MessageViewModel
    {
        public override string Title
        {
            get => ResourceMap.GetValue("Title").ValueAsString;
            // Assignments are ignored, so the title always comes from the resource map.
            protected set
            {
                // do nothing
            }
        }

        public override string Description
        {
            get => ResourceMap.GetValue("Description").ValueAsString;
            protected set
            {
                // do nothing
            }
        }

        public override string PrimaryButtonText
        {
            get => ResourceMap.GetValue("Retry").ValueAsString;
            protected set
            {
                // do nothing
            }
        }

        public override string SecondaryButtonText
        {
            get => ResourceMap.GetValue("Close").ValueAsString;
            protected set
            {
                // do nothing
            }
        }

        public override ICommand PrimaryCommand
        {
            get => new RelayCommand(Retry);
            protected set
            {
                // do nothing
            }
        }

        public override ICommand SecondaryCommand
        {
            get => new RelayCommand(Close);
            protected set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Null until Prepare has run, so Retry depends on Prepare having stored a
        /// NetworkConnectionFailedRouteKey.
        /// </summary>
        private NetworkConnectionFailedRouteKey NetworkConnectionFailedRouteKey => RouteKey as NetworkConnectionFailedRouteKey;

        private ResourceMap ResourceMap { get; }

        /// <summary>
        /// True, so loading the view logs the launch as visibly complete.
        /// </summary>
        protected sealed override bool Interactable => true;

        public NetworkConnectionFailedViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
        {
            // Resolved once per instance. The getters above look up keys such as Title and Retry
            // inside this subtree.
            ResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/NetworkConnectionFailed");
        }

        public override bool Prepare(object key)
        {
            // A route key of any other type throws rather than returning false, so the router
            // never gets a skip from this class. A matching key always yields true.
            if (key is not NetworkConnectionFailedRouteKey networkConnectionFailedRouteKey)
            {
                throw new ArgumentException("Unexpected route key type.", nameof(key));
            }

            RouteKey = networkConnectionFailedRouteKey;
            return true;
        }

        private async void Retry()
        {
            // Navigates through the scoped dispatcher to the page named by the retry key carried
            // in the stored route key.
            await Dispatcher.Dispatch(new NavigateToPage(NetworkConnectionFailedRouteKey.RetryRouteKey)).ConfigureAwait(false);
        }

        private async void Close()
        {
            await Dispatcher.Dispatch(new CloseApplication()).ConfigureAwait(false);
        }
    }
}
