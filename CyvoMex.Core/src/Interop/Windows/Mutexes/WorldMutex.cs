namespace CyvoMex.Core.Interop.Windows.Mutexes;

/// <summary>
/// A named mutex shared by every process of the machine (a named System.Threading.Mutex, which
/// also works on Linux). The thread that holds it may lock it again; each Lock needs its Unlock.
/// </summary>
public sealed class WorldMutex : IDisposable
{
    private readonly Mutex _mutex;
    private readonly ThreadLocal<int> _lockCount = new();

    public WorldMutex(string name)
    {
        _mutex = new Mutex(false, @"Global\" + name);
    }

    /// <summary>
    /// Waits up to the given time; a mutex left behind by a process that ended counts as taken.
    /// </summary>
    public bool Lock(uint milliseconds)
    {
        bool acquired;
        try
        {
            acquired = _mutex.WaitOne(milliseconds >= int.MaxValue ? Timeout.Infinite : (int)milliseconds);
        }
        catch (AbandonedMutexException)
        {
            acquired = true;
        }

        if (acquired)
            _lockCount.Value++;
        return acquired;
    }

    /// <summary>
    /// Releases one Lock of this thread; a thread that holds nothing releases nothing.
    /// </summary>
    public void Unlock()
    {
        if (_lockCount.Value == 0)
            return;

        _lockCount.Value--;
        _mutex.ReleaseMutex();
    }

    public void Dispose()
    {
        _mutex.Dispose();
        _lockCount.Dispose();
    }
}
