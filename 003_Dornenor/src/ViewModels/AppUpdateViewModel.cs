/*
 * The update page that hosts one step at a time. Prepare accepts only an AppUpdateRouteKey and
 * maps its child key to a step view model type. If the active step already has that type it is
 * reused; otherwise a new one comes from the service container. The step is prepared with the
 * page's shared retry state and is kept as Candidate only if it accepts. Initialize then makes
 * Candidate the active step: the setter disposes the old step, raises the property change and
 * initializes the new one.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.ViewModels.States;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The view model for <see cref="AppUpdateView"/>.
    /// </summary>
    [Route(typeof(AppUpdateRouteKey), InstanceType.Transient)]
    public class AppUpdateViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, IServiceProvider container, WindowService windowService) : NavigatableViewModel(dispatcher, lifecycleLogger, windowService), IPageViewModel
    {
        /// <summary>
        /// The step currently shown. It changes only through the ActiveViewModel setter.
        /// </summary>
        private IAppUpdateComponentViewModel? activeViewModel;

        /// <summary>
        /// Gets the active view model.
        /// </summary>
        public IAppUpdateComponentViewModel? ActiveViewModel
        {
            get => activeViewModel;
            protected set
            {
                // Setting the same instance raises no change notice and just runs Initialize again
                // on it.
                if (value == activeViewModel)
                {
                    activeViewModel?.Initialize();
                    return;
                }
                else
                {
                    // The replaced step is disposed before the field changes, so its handlers are
                    // dropped before the new step starts.
                    activeViewModel?.Dispose();
                }

                activeViewModel = value;
                OnPropertyChanged();

                activeViewModel?.Initialize();
            }
        }

        /// <summary>
        /// The step accepted by the last successful Prepare, waiting for Initialize to make it
        /// active. A refused Prepare leaves it unchanged.
        /// </summary>
        private IAppUpdateComponentViewModel? Candidate { get; set; }

        private IServiceProvider Container { get; } = container;

        /// <summary>
        /// One instance lives for the life of the page and is passed to each step's Prepare. The
        /// retry-exhausted step reads IsUpdateRetryExhausted from it.
        /// </summary>
        private AppUpdateRetryState AppUpdateRetryState { get; } = new AppUpdateRetryState();

        /// <inheritdoc/>
        public IPageRouteKey RouteKey { get; private set; } = default!;

        /// <inheritdoc/>
        protected sealed override bool Interactable => false;

        /// <inheritdoc/>
        public override void Initialize()
        {
            // Activation is put off until Initialize, so a step that refused in Prepare never
            // becomes active.
            ActiveViewModel = Candidate;
        }

        /// <inheritdoc/>
        public override bool Prepare(object key)
        {
            if (key is not AppUpdateRouteKey routeKey)
            {
                // Any key other than AppUpdateRouteKey throws.
                throw new NotImplementedException();
            }

            RouteKey = routeKey;

            // The page accepts only when the child step accepts. RouteKey has already been updated
            // at this point.
            if (!PrepareChildViewModel(routeKey.Child))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void Dispose(bool cleanManagedResources)
        {
            if (cleanManagedResources)
            {
                // The active step is disposed here, and the candidate below is disposed only when
                // it is a different instance, so no step is disposed twice.
                activeViewModel?.Dispose();
                // A step prepared but not yet made active is this page's too.
                if (Candidate != activeViewModel)
                {
                    Candidate?.Dispose();
                }
            }
        }

        private bool PrepareChildViewModel(IComponentRouteKey<AppUpdateRouteKey> routeKey)
        {
            // The view model type comes from the child route key's runtime type.
            var viewModelType = ViewModel.GetViewModelType(routeKey.GetType());
            if (viewModelType.VMType == ActiveViewModel?.GetType())
            {
                // The reused step is moved to this page's current dispatcher scope before it is
                // prepared again.
                ActiveViewModel.SetScope(Dispatcher.Scope);

                // If the reused step refuses, it stays active and Candidate keeps its earlier
                // value.
                var prepared = ActiveViewModel.Prepare(routeKey, AppUpdateRetryState);
                if (prepared)
                {
                    Candidate = ActiveViewModel;
                }

                return prepared;
            }
            else
            {
                // A new instance comes from the container for each change of step type.
                var viewModel = (IAppUpdateComponentViewModel)Container.GetRequiredService(viewModelType.VMType);
                viewModel.SetScope(Dispatcher.Scope);

                var prepared = viewModel.Prepare(routeKey, AppUpdateRetryState);
                if (prepared)
                {
                    Candidate = viewModel;
                }
                else
                {
                    // A refused new step is held by nothing else, so it is disposed here.
                    viewModel.Dispose();
                }

                return prepared;
            }
        }
    }
}
