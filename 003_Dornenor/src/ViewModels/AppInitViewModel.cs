/*
 * Hosts one app-init step at a time inside a page. Prepare maps the route key's child to a step
 * view model type. It reuses the step already shown when the type matches, or gets a new one from
 * the container, and parks a step that accepts as the candidate. Initialize then swaps the
 * candidate in through the ActiveViewModel setter, which disposes the old step and initializes the
 * new one, so Prepare must run before Initialize.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// The view model for <see cref="AppInitView"/>: it shows the step its route key names.
    /// </summary>
    [Route(typeof(AppInitRouteKey), InstanceType.Transient)]
    public class AppInitViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, IServiceProvider container, WindowService windowService) : NavigatableViewModel(dispatcher, lifecycleLogger, windowService), IPageViewModel
    {
        private AppInitStepViewModel? activeViewModel;

        /// <summary>
        /// Gets the active step. The replaced step is disposed and the new one initialized.
        /// </summary>
        public AppInitStepViewModel? ActiveViewModel
        {
            get => activeViewModel;
            protected set
            {
                // Reassigning the step already shown, as after a reused Prepare, leaves it
                // undisposed and only initializes it again.
                if (value == activeViewModel)
                {
                    activeViewModel?.Initialize();
                    return;
                }

                activeViewModel?.Dispose();
                activeViewModel = value;
                OnPropertyChanged();

                activeViewModel?.Initialize();
            }
        }

        /// <summary>
        /// Holds the last step that accepted Prepare until Initialize shows it; a refused Prepare
        /// leaves the previous candidate in place.
        /// </summary>
        private AppInitStepViewModel? Candidate { get; set; }

        private IServiceProvider Container { get; } = container;

        /// <inheritdoc/>
        public IPageRouteKey RouteKey { get; private set; } = default!;

        /// <inheritdoc/>
        protected sealed override bool Interactable => false;

        /// <inheritdoc/>
        public override void Initialize()
        {
            ActiveViewModel = Candidate;
        }

        /// <inheritdoc/>
        public override bool Prepare(object key)
        {
            if (key is not AppInitRouteKey routeKey)
            {
                throw new NotImplementedException();
            }

            RouteKey = routeKey;

            // If the step refuses, the whole page navigation is refused too.
            return PrepareChildViewModel(routeKey.Child);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool cleanManagedResources)
        {
            if (cleanManagedResources)
            {
                activeViewModel?.Dispose();
            }
        }

        private bool PrepareChildViewModel(IComponentRouteKey<AppInitRouteKey> routeKey)
        {
            // For example, AppInitRouteKey(new MainAppLauncherRouteKey()) resolves the step type
            // from the MainAppLauncherRouteKey type.
            var viewModelType = ViewModel.GetViewModelType(routeKey.GetType());
            // The step already shown is prepared again rather than recreated.
            var viewModel = viewModelType.VMType == ActiveViewModel?.GetType()
                ? ActiveViewModel
                : (AppInitStepViewModel)Container.GetRequiredService(viewModelType.VMType);

            // The step gets this page's dispatcher scope before Prepare, which may already
            // dispatch.
            viewModel.SetScope(Dispatcher.Scope);

            var prepared = viewModel.Prepare(routeKey);
            if (prepared)
            {
                Candidate = viewModel;
            }
            else if (viewModel != ActiveViewModel)
            {
                // A refused new step is disposed; a refused reused step is still shown, so it is
                // kept.
                viewModel.Dispose();
            }

            return prepared;
        }
    }
}
