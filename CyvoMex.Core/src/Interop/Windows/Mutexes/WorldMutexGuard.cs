namespace CyvoMex.Core.Interop.Windows.Mutexes;

/// <summary>
/// Takes a WorldMutex for the guard's lifetime, waiting at most the timeout; IsLockAcquired tells
/// whether it got it, and Dispose releases it then.
/// </summary>
public sealed class WorldMutexGuard : IDisposable
{
    public const uint DefaultTimeoutMilliseconds = 5000;

    private readonly WorldMutex _mutex;
    private bool _disposed;

    public WorldMutexGuard(WorldMutex mutex, uint timeoutMilliseconds = DefaultTimeoutMilliseconds)
    {
        _mutex = mutex;
        IsLockAcquired = mutex.Lock(timeoutMilliseconds);
    }

    public bool IsLockAcquired { get; }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        if (IsLockAcquired)
            _mutex.Unlock();
    }
}
