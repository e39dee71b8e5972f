using CommunityToolkit.Mvvm.Input;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using System.Windows.Input;
using Windows.ApplicationModel.Resources.Core;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// A page that tells what failed and offers Retry, which goes back to the page that can try
    /// again, and Close. Its texts are the Title, Description, Retry and Close strings of its
    /// resource subtree.
    /// </summary>
    public abstract class FailureMessageViewModel<TRouteKey>(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService, string resourceSubtree)
        : MessageViewModel(dispatcher, lifecycleLogger, windowService)
        where TRouteKey : class, IPageRouteKey
    {
        public override string Title { get => Resource("Title"); protected set { } }

        public override string Description { get => Resource(DescriptionKey); protected set { } }

        public override string PrimaryButtonText { get => Resource("Retry"); protected set { } }

        public override string SecondaryButtonText { get => Resource("Close"); protected set { } }

        public override ICommand PrimaryCommand { get => new RelayCommand(Retry); protected set { } }

        public override ICommand SecondaryCommand { get => new RelayCommand(Close); protected set { } }

        protected sealed override bool Interactable => true;

        protected TRouteKey PageRouteKey => (TRouteKey)RouteKey;

        /// <summary>
        /// The page Retry navigates to.
        /// </summary>
        protected abstract IPageRouteKey RetryRouteKey { get; }

        protected virtual string DescriptionKey => "Description";

        /// <summary>
        /// Read when shown, so the page can be prepared where no resources are loaded.
        /// </summary>
        private string Resource(string key) => ResourceManager.Current.MainResourceMap.GetSubtree($"Resources/Dornenor/{resourceSubtree}").GetValue(key).ValueAsString;

        public override bool Prepare(object key)
        {
            RouteKey = key as TRouteKey ?? throw new ArgumentException("Unexpected route key type.", nameof(key));
            return true;
        }

        private async void Retry()
        {
            await Dispatcher.Dispatch(new NavigateToPage(RetryRouteKey)).ConfigureAwait(false);
        }

        private async void Close()
        {
            await Dispatcher.Dispatch(new CloseApplication()).ConfigureAwait(false);
        }
    }
}
