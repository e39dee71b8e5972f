/*
 * Sends each of two startup milestone messages through the dispatcher at most once per instance.
 * LaunchResponsive sends AppWindowShowed and LaunchVisibleComplete sends
 * FirstInteractableScreenShowed. A shared lock makes check-and-set atomic, so concurrent callers
 * cannot both pass the guard.
 */
using Dornenor.Messages;

namespace Dornenor.Loggers;

public sealed class AppLifecycleLogger(Dispatchers.Dispatcher dispatcher)
{
    public Dispatchers.Dispatcher Dispatcher { get; } = dispatcher;
    private bool LaunchResponsiveLogged;
    private bool LaunchVisibleCompleteLogged;
    private readonly object Lock = new();

    /// <summary>
    /// Being async void, the caller cannot await the dispatch or observe its outcome; it returns at
    /// the first await.
    /// </summary>
    public async void LaunchResponsive()
    {
        lock (Lock)
        {
            if (LaunchResponsiveLogged)
            {
                return;
            }

            // The flag is set before dispatching, so a dispatch that fails is not retried on a
            // later call.
            LaunchResponsiveLogged = true;
        }

        await Dispatcher.Dispatch(new AppWindowShowed()).ConfigureAwait(false);
    }

    public async void LaunchVisibleComplete(string viewModel)
    {
        lock (Lock)
        {
            if (LaunchVisibleCompleteLogged)
            {
                return;
            }
            LaunchVisibleCompleteLogged = true;
        }

        await Dispatcher.Dispatch(new FirstInteractableScreenShowed(viewModel)).ConfigureAwait(false);
    }
}
