/*
 * Abstract base for page view models that show a message with a title, a description and two
 * buttons, each bound to its own command. Derived classes supply every text and command and still
 * implement Prepare and Interactable from the navigatable base, while Initialize and Dispose here
 * do nothing.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.ViewModels;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers;
using Dornenor.Services;
using System.Windows.Input;

namespace Dornenor.ViewModels
{
    public abstract class MessageViewModel : NavigatableViewModel, IPageViewModel
    {
        public abstract string Title { get; protected set; }
        public abstract string Description { get; protected set; }
        public abstract string PrimaryButtonText { get; protected set; }
        public abstract string SecondaryButtonText { get; protected set; }
        public abstract ICommand PrimaryCommand { get; protected set; }
        public abstract ICommand SecondaryCommand { get; protected set; }
        /// <summary>
        /// Null until a derived class assigns it, as NetworkConnectionFailedViewModel does in
        /// Prepare.
        /// </summary>
        public IPageRouteKey RouteKey { get; protected set; }

        protected MessageViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
        {
        }

        public override void Initialize()
        {
        }

        protected override void Dispose(bool cleanManagedResources)
        {
        }
    }
}
