namespace Dornenor.Utils;

/// <summary>
/// Lets one asynchronous action run at a time; the others wait their turn without blocking a
/// thread.
/// </summary>
public sealed class AsyncLock
{
    private readonly SemaphoreSlim Semaphore = new(1, 1);

    public async Task<T> Lock<T>(Func<Task<T>> action)
    {
        await Semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            return await action().ConfigureAwait(false);
        }
        finally
        {
            Semaphore.Release();
        }
    }
}
