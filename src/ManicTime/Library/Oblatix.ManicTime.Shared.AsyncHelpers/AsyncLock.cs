namespace Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>A lock that can be awaited; disposing what TryLockAsync gives releases it.</summary>
public class AsyncLock
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>Waits until the lock is free.</summary>
    public async Task<IDisposable> TryLockAsync() => (await TryLockAsync(Timeout.InfiniteTimeSpan).ConfigureAwait(false))!;

    /// <summary>Null when the lock is not free within the timeout.</summary>
    public async Task<IDisposable?> TryLockAsync(TimeSpan timeout) =>
        await _semaphore.WaitAsync(timeout).ConfigureAwait(false) ? new Disposable(() => _semaphore.Release()) : null;
}
