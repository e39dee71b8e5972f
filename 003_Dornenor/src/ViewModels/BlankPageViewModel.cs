/*
 * A placeholder page with no content of its own. Prepare accepts only a BlankPageRouteKey and
 * stores it as RouteKey. The page is not interactable, and Initialize and Dispose do nothing.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using System;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The view model for <see cref="BlankPage"/>.
    /// </summary>
    [Route(typeof(BlankPageRouteKey), InstanceType.Transient)]
    public class BlankPageViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService) : NavigatableViewModel(dispatcher, lifecycleLogger, windowService), IPageViewModel
    {
        /// <inheritdoc/>
        public IPageRouteKey RouteKey { get; private set; } = default!;

        /// <inheritdoc/>
        protected override bool Interactable => false;

        /// <inheritdoc/>
        public override void Initialize()
        {
        }

        /// <inheritdoc/>
        public override bool Prepare(object key)
        {
            // Any other key type throws instead of being refused with false.
            if (key is not BlankPageRouteKey routeKey)
            {
                throw new NotImplementedException();
            }

            // The key is stored so the page can report which route it shows.
            RouteKey = routeKey;

            // Nothing else is needed, so a matching key is always accepted.
            return true;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool cleanManagedResources)
        {
        }
    }
}
