/*
 * Hosts the app's current page and underlay and swaps them in response to dispatched navigation
 * messages. Initialize registers four handlers on the dispatcher and then requests the first page.
 * Each handler resolves the target view model by route key type, replaces the active one, and
 * replies through the message's scoped dispatcher with a navigated, skipped, unmounted or rejected
 * message. Blank view models stand for the empty state, and PageVisibility collapses the page
 * while the blank one is active. Disposal deregisters the handlers and clears both slots,
 * disposing their occupants.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Dispatchers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.ViewModels.Attributes;
using Dornenor.ViewModels.RouteKeys;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Dornenor.ViewModels
{
    public partial class RouterViewModel : ViewModel
    {
        private Dispatcher Dispatcher { get; }
        private IServiceProvider Container { get; }

        private IPageViewModel activePageViewModel;
        public IPageViewModel ActivePageViewModel
        {
            get => activePageViewModel;
            protected set
            {
                // A new value disposes the old view model before initializing the new one, so only
                // one page is live. Assigning the same instance again only re-runs Initialize,
                // which is how a reused page view model picks up a fresh route key.
                if (activePageViewModel != value)
                {
                    activePageViewModel?.Dispose();
                    activePageViewModel = value;
                    OnPropertyChanged(nameof(ActivePageViewModel));
                    activePageViewModel?.Initialize();

                    // Only the blank page collapses the page area. Any other value, including null
                    // during disposal, makes it visible.
                    if (activePageViewModel is BlankPageViewModel)
                    {
                        PageVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        PageVisibility = Visibility.Visible;
                    }

                    return;
                }

                activePageViewModel?.Initialize();
            }
        }

        private IUnderlayViewModel activeUnderlayViewModel;
        public IUnderlayViewModel ActiveUnderlayViewModel
        {
            get => activeUnderlayViewModel;
            protected set
            {
                // Unlike the page setter, Initialize runs here only when the same instance is
                // assigned again, not when a new underlay is set.
                if (activeUnderlayViewModel != value)
                {
                    activeUnderlayViewModel?.Dispose();
                    activeUnderlayViewModel = value;
                    OnPropertyChanged(nameof(ActiveUnderlayViewModel));
                }
                else
                {
                    activeUnderlayViewModel?.Initialize();
                }
            }
        }

        public ICommand InitializeCommand => new RelayCommand(Initialize);

        /// <summary>
        /// The toolkit generates the observable PageVisibility property from this field. It starts
        /// collapsed to match the blank page set in the constructor.
        /// </summary>
        [ObservableProperty]
        private Visibility pageVisibility = Visibility.Collapsed;

        // Note: Only modified via RegisterNavigationHandlers() and DeregisterNavigationHandlers().
        private List<Action> Unsubscribers { get; } = new();

        public RouterViewModel(Dispatcher dispatcher, IServiceProvider container, WindowService windowService) : base(windowService)
        {
            Dispatcher = dispatcher;
            Container = container;
            // Both slots start with blank view models, which the unmount handlers treat as the
            // already-unmounted state.
            ActivePageViewModel = Container.GetRequiredService<BlankPageViewModel>();
            ActiveUnderlayViewModel = Container.GetRequiredService<BlankUnderlayViewModel>();
        }

        protected override void Dispose(bool cleanManagedResources)
        {
            if (cleanManagedResources)
            {
                DeregisterNavigationHandlers();
                // Setting null through the setters disposes the current page and underlay view
                // models.
                ActivePageViewModel = null;
                ActiveUnderlayViewModel = null;
            }
        }

        private void Initialize()
        {
            // Handlers are registered before the first dispatch so that the initial NavigateToPage
            // reaches HandleNavigateToPage. The returned task is discarded.
            RegisterNavigationHandlers();
            _ = Dispatcher.Dispatch(new NavigateToPage(new AppDisablementCheckerRouteKey())).ConfigureAwait(false);
        }

        private async void HandleNavigateToPage(NavigateToPage message, IScopedDispatcher dispatcher)
        {
            // A view model whose Prepare returns false leaves the active page unchanged and is
            // reported as skipped.
            if (!TryGetViewModelToRender(message, out var viewModelToRender))
            {
                await dispatcher.Dispatch(new NavigateToPageSkipped(message.RouteKey)).ConfigureAwait(false);
                return;
            }

            ActivePageViewModel = viewModelToRender;
            await dispatcher.Dispatch(new PageNavigated(message.RouteKey)).ConfigureAwait(false);
        }

        private async void HandleNavigateToUnderlay(NavigateToUnderlay message, IScopedDispatcher dispatcher)
        {
            if (!TryGetViewModelToRender(message, out var viewModelToRender))
            {
                await dispatcher.Dispatch(new NavigateToUnderlaySkipped(message.RouteKey)).ConfigureAwait(false);
                return;
            }

            ActiveUnderlayViewModel = viewModelToRender;
            await dispatcher.Dispatch(new UnderlayNavigated(message.RouteKey)).ConfigureAwait(false);
        }

        private async void HandleUnmountPage(UnmountPage message, IScopedDispatcher dispatcher)
        {
            if (ActivePageViewModel is BlankPageViewModel)
            {
                await dispatcher.Dispatch(new UnmountPageRejected(UnmountPageRejectedReason.AlreadyUnmounted)).ConfigureAwait(false);
                return;
            }

            // The route key is read before the swap, because assigning the blank view model
            // disposes the current one.
            var routeKey = ActivePageViewModel.RouteKey;
            var viewModel = Container.GetRequiredService<BlankPageViewModel>();
            ActivePageViewModel = viewModel;
            await dispatcher.Dispatch(new PageUnmounted(routeKey)).ConfigureAwait(false);
        }

        private async void HandleUnmountUnderlay(UnmountUnderlay message, IScopedDispatcher dispatcher)
        {
            if (ActiveUnderlayViewModel is BlankUnderlayViewModel)
            {
                await dispatcher.Dispatch(new UnmountUnderlayRejected(UnmountUnderlayRejectedReason.AlreadyUnmounted)).ConfigureAwait(false);
                return;
            }

            // Same ordering as for pages: capture the key, then replace and dispose.
            var routeKey = ActiveUnderlayViewModel.RouteKey;
            var viewModel = Container.GetRequiredService<BlankUnderlayViewModel>();
            ActiveUnderlayViewModel = viewModel;
            await dispatcher.Dispatch(new UnderlayUnmounted(routeKey)).ConfigureAwait(false);
        }

        private bool TryGetViewModelToRender(NavigateToPage message, out IPageViewModel candidate)
        {
            var (viewModelType, _) = GetViewModelType(message.RouteKey.GetType());
            // Starts as the active view model so the reuse branch can prepare it in place.
            candidate = ActivePageViewModel;

            // If the active page already has the target type, the existing instance is rescoped
            // and prepared again instead of being resolved anew. If Prepare fails, it stays active
            // and is not disposed. Two successive navigations to keys mapping to the same type
            // therefore keep one instance, and the setter then only re-initializes it.
            if (viewModelType == ActivePageViewModel?.GetType())
            {
                candidate.SetScope(message);
                return candidate.Prepare(message.RouteKey);
            }

            candidate = Container.GetRequiredService(viewModelType) as IPageViewModel;
            candidate.SetScope(message);
            // A freshly resolved candidate that rejects its key is disposed here, since it never
            // becomes active.
            if (!candidate.Prepare(message.RouteKey))
            {
                candidate.Dispose();
                return false;
            }

            return true;
        }

        private bool TryGetViewModelToRender(NavigateToUnderlay message, out IUnderlayViewModel candidate)
        {
            var (viewModelType, _) = GetViewModelType(message.RouteKey.GetType());
            candidate = ActiveUnderlayViewModel;

            if (viewModelType == ActiveUnderlayViewModel?.GetType())
            {
                candidate.SetScope(message);
                return candidate.Prepare(message.RouteKey);
            }

            candidate = Container.GetRequiredService(viewModelType) as IUnderlayViewModel;
            candidate.SetScope(message);
            if (!candidate.Prepare(message.RouteKey))
            {
                candidate.Dispose();
                return false;
            }

            return true;
        }

        private void RegisterNavigationHandlers()
        {
            // The list is locked so that registering and deregistering do not interleave.
            lock (Unsubscribers)
            {
                Unsubscribers.Add(Dispatcher.Register<NavigateToPage>(HandleNavigateToPage));
                Unsubscribers.Add(Dispatcher.Register<NavigateToUnderlay>(HandleNavigateToUnderlay));
                Unsubscribers.Add(Dispatcher.Register<UnmountPage>(HandleUnmountPage));
                Unsubscribers.Add(Dispatcher.Register<UnmountUnderlay>(HandleUnmountUnderlay));
            }
        }

        private void DeregisterNavigationHandlers()
        {
            lock (Unsubscribers)
            {
                // Each stored action removes one handler registration. Clearing the list
                // afterwards lets a later RegisterNavigationHandlers start from an empty list.
                foreach (var unsubscriber in Unsubscribers)
                {
                    unsubscriber();
                }
                Unsubscribers.Clear();
            }
        }
    }
}
