/*
 * Base class for non-interactive loader pages. It exposes a localized title from the loader
 * resource subtree and a route key that derived pages assign in Prepare. The title is read from
 * resources each time it is requested.
 */
using Windows.ApplicationModel.Resources.Core;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;

namespace Dornenor.ViewModels
{
    public abstract class LoaderViewModel : NavigatableViewModel, IPageViewModel
    {
        public string Title => ResourceMap.GetValue("Title").ValueAsString;

        private ResourceMap ResourceMap { get; }

        /// <summary>
        /// Derived classes set this property; it stays null until their Prepare has run.
        /// </summary>
        public IPageRouteKey RouteKey { get; protected set; }

        protected LoaderViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
        {
            ResourceMap = ResourceManager.Current.MainResourceMap.GetSubtree("Resources/Dornenor/Loader");
        }
    }
}
