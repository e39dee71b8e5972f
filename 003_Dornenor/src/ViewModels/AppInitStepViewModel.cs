using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Services;

namespace Dornenor.ViewModels
{
    /// <summary>
    /// Represents the base view model for a step of the app-init page <see cref="AppInitViewModel"/>.
    /// </summary>
    public abstract class AppInitStepViewModel : NavigatableViewModel
    {
        /// <summary>
        /// The text the page shows under the loader while this step runs.
        /// </summary>
        public abstract string Description { get; protected set; }

        protected AppInitStepViewModel(IScopedDispatcher dispatcher, AppLifecycleLogger lifecycleLogger, WindowService windowService) : base(dispatcher, lifecycleLogger, windowService)
        {
        }
    }
}
