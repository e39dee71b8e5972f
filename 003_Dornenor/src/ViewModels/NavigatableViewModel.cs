/*
 * Base for view models the router can navigate to. It holds the scoped dispatcher that SetScope
 * points at the current navigation message, requires Prepare and Initialize from subclasses, and
 * reports launch completion when the view's loaded command fires.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Loggers;
using Dornenor.Services;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace Dornenor.ViewModels
{
    public abstract class NavigatableViewModel : ViewModel, INavigatableViewModel
    {
        /// <summary>
        /// Whether the user can interact with the app while this view model is active.
        /// </summary>
        protected abstract bool Interactable { get; }

        public ICommand LoadedCommand => new RelayCommand(ComponentLoaded);
        protected IScopedDispatcher Dispatcher { get; }

        private AppLifecycleLogger LifecycleLogger { get; }

        protected NavigatableViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(windowService)
        {
            Dispatcher = dispatcher;
            LifecycleLogger = lifecycleLogger;
        }

        /// <summary>
        /// The router calls this before Prepare, so later dispatches from this view model run in
        /// the message's scope.
        /// </summary>
        public void SetScope(IDispatchable scope) => Dispatcher.SetScope(scope);

        public abstract bool Prepare(object key);

        public abstract void Initialize();

        protected void ComponentLoaded()
        {
            // Only interactable view models log the launch as visibly complete, keyed by their
            // full type name.
            if (Interactable)
            {
                LifecycleLogger.LaunchVisibleComplete(GetType().FullName);
            }
        }
    }
}
