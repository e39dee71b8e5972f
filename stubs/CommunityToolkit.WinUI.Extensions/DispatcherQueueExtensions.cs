// Off Windows only: stand-in for CommunityToolkit.WinUI.Extensions' DispatcherQueue.EnqueueAsync,
// which no registry here serves; written from the app's calls. On Windows the real package is used.
using Microsoft.UI.Dispatching;

namespace CommunityToolkit.WinUI;

public static class DispatcherQueueExtensions
{
    /// <summary>
    /// Runs the function on the queue's thread and completes with what its task completes with.
    /// </summary>
    public static Task<T> EnqueueAsync<T>(this DispatcherQueue dispatcher, Func<Task<T>> function)
    {
        var completion = new TaskCompletionSource<T>();
        if (!dispatcher.TryEnqueue(async () =>
        {
            try
            {
                completion.SetResult(await function().ConfigureAwait(false));
            }
            catch (Exception e)
            {
                completion.SetException(e);
            }
        }))
        {
            completion.SetException(new InvalidOperationException("Failed to enqueue the operation"));
        }

        return completion.Task;
    }

    /// <summary>
    /// Runs the function on the queue's thread and completes when its task has completed.
    /// </summary>
    public static Task EnqueueAsync(this DispatcherQueue dispatcher, Func<Task> function) =>
        dispatcher.EnqueueAsync(async () =>
        {
            await function().ConfigureAwait(false);
            return true;
        });

    /// <summary>
    /// Runs the action on the queue's thread and completes when it has run.
    /// </summary>
    public static Task EnqueueAsync(this DispatcherQueue dispatcher, Action function) =>
        dispatcher.EnqueueAsync(() =>
        {
            function();
            return Task.FromResult(true);
        });
}
