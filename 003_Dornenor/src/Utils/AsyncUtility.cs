namespace Dornenor.Utils;

/// <summary>
/// Runs asynchronous code to its end from synchronous code. The work runs on the thread pool, so
/// waiting for it does not deadlock a UI thread's context.
/// </summary>
public static class AsyncUtility
{
    public static void RunSync(Func<Task> func) => Task.Run(func).GetAwaiter().GetResult();

    public static T RunSync<T>(Func<Task<T>> func) => Task.Run(func).GetAwaiter().GetResult();
}
