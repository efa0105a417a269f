/*
 * Serializes kernel-driver lifecycle steps across processes with one named mutex, waiting up to 60
 * seconds for it. Acquire returns an owner whose first Dispose unlocks and disposes the mutex;
 * later Dispose calls do nothing.
 */
using System.Diagnostics.CodeAnalysis;
using CyvoMex.Core.Interop.Windows.Mutexes;

namespace CyvoMex.Driver.Synchronization.Windows
{
  /// <summary>
  /// World mutex guard serializing kernel-driver lifecycle operations. Mutex acquisition is bounded by a timeout.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal sealed class WindowsDriverLifecycleLock : System.IDisposable
  {
    private const string MutexName = "CyvoMexDriver_WindowsDriverLifecycle";
    private const uint AcquisitionTimeoutMilliseconds = 60000;

    private readonly WorldMutex _mutex;
    private bool _disposed;

    private WindowsDriverLifecycleLock(WorldMutex mutex)
    {
      _mutex = mutex;
    }

    internal static WindowsDriverLifecycleLock Acquire()
    {
      var mutex = new WorldMutex(MutexName);

      // If locking throws or times out, the mutex is disposed before the exception propagates,
      // because no lock object will exist to release it.
      try
      {
        var acquired = mutex.Lock(AcquisitionTimeoutMilliseconds);

        if (!acquired)
        {
          mutex.Unlock();
          acquired = mutex.Lock(0);
        }

        // Reaching this check with false means neither the 60-second wait nor the immediate second
        // attempt obtained the lock.
        if (!acquired)
        {
          throw new System.TimeoutException("Timed out while waiting for the Windows driver lifecycle lock.");
        }

        return new WindowsDriverLifecycleLock(mutex);
      }
      catch
      {
        mutex.Dispose();
        throw;
      }
    }

    public void Dispose()
    {
      if (_disposed) return;

      _disposed = true;
      _mutex.Unlock();
      _mutex.Dispose();
    }
  }
}
