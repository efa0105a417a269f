/*
 * Provides named, machine-wide mutex locks for five hardware areas: SMBus, ISA bus, embedded
 * controller, PCI and CPU. Each lock is a static WorldMutex created once when the class is first
 * used. Every acquire path wraps the mutex in a WorldMutexGuard and returns the guard only when
 * IsLockAcquired is true. The caller releases the lock by disposing the returned object. Blocking
 * methods throw TimeoutException when the lock is not obtained, Try methods return false with a
 * null guard, and GetAddressSpaceLock maps driver address spaces to the lock that covers them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyvoMex.Core.Interop.Windows.Mutexes;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Synchronization
{
  /// <summary>
  /// Shared access mutexes used to coordinate hardware access performed through CyvoMex.Driver.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public static class DriverHardwareAccessMutexes
  {
    /// <summary>
    /// These fixed names are what any other process must open to share a lock, so renaming one
    /// stops this code from excluding holders that still use the old name.
    /// </summary>
    private const string SMBusAccessMutexName = "Access_SMBUS.HTP.Method";
    private const string IsaBusAccessMutexName = "Access_ISABUS.HTP.Method";
    private const string EmbeddedControllerAccessMutexName = "Access_EC";
    private const string PciAccessMutexName = "Access_PCI";
    private const string CPUAccessMutexName = "Access_CPU.HTP.Method";

    /// <summary>
    /// One instance per lock lives for the whole process, and every guard built below wraps one of
    /// these shared instances.
    /// </summary>
    private static readonly WorldMutex s_smbusAccessMutex = new(SMBusAccessMutexName);
    private static readonly WorldMutex s_isaBusAccessMutex = new(IsaBusAccessMutexName);
    private static readonly WorldMutex s_embeddedControllerAccessMutex = new(EmbeddedControllerAccessMutexName);
    private static readonly WorldMutex s_pciAccessMutex = new(PciAccessMutexName);
    private static readonly WorldMutex s_cpuAccessMutex = new(CPUAccessMutexName);

    /// <summary>
    /// Acquires an inter-process lock around hardware access through the SMBus namespace mutex.
    /// </summary>
    public static IDisposable AcquireSMBusAccess()
    {
      var guard = new WorldMutexGuard(s_smbusAccessMutex);

      // A guard that did not get the lock is disposed before the throw, because the caller never
      // receives it. Callers therefore get either a held lock or an exception.
      if (guard.IsLockAcquired)
      {
        return guard;
      }

      guard.Dispose();
      throw new TimeoutException("The SMBus access mutex could not be acquired within the configured timeout.");
    }

    /// <summary>
    /// Acquires an inter-process lock around hardware access through the ISA namespace mutex.
    /// </summary>
    public static IDisposable AcquireIsaBusAccess()
    {
      return Acquire(s_isaBusAccessMutex);
    }

    /// <summary>
    /// Acquires an inter-process lock around hardware access through the embedded controller namespace mutex.
    /// </summary>
    public static IDisposable AcquireEmbeddedControllerAccess()
    {
      return Acquire(s_embeddedControllerAccessMutex);
    }

    /// <summary>
    /// Attempts to acquire an inter-process lock around embedded controller access without waiting.
    /// </summary>
    /// <param name="guard">The lock guard, if acquired.</param>
    public static bool TryAcquireEmbeddedControllerAccess(out IDisposable? guard)
    {
      return TryAcquire(s_embeddedControllerAccessMutex, out guard);
    }

    /// <summary>
    /// Acquires an inter-process lock around hardware access through the PCI namespace mutex.
    /// </summary>
    public static IDisposable AcquirePciAccess()
    {
      return Acquire(s_pciAccessMutex);
    }

    /// <summary>
    /// Acquires an inter-process lock around hardware access through the CPU namespace mutex.
    /// </summary>
    public static IDisposable AcquireCPUAccess()
    {
      return Acquire(s_cpuAccessMutex);
    }

    /// <summary>
    /// Attempts to acquire an inter-process lock around driver hardware access without waiting.
    /// </summary>
    /// <param name="space">The hardware access address space.</param>
    /// <param name="guard">The lock guard, if acquired.</param>
    public static bool TryAcquireHardwareAccess(
      DriverHardwareAccessSpace space,
      out IDisposable? guard)
    {
      // Example: DriverHardwareAccessSpace.SmiCall maps to HardwareAccessLock.IsaBus, so the ISA
      // bus mutex is tried.
      var addressSpaceLock = GetAddressSpaceLock(space);

      // Only IsaBus and Pci are handled here. Any other mapped lock, or a space with no lock,
      // falls through to false with a null guard, the same result as a busy lock.
      if (addressSpaceLock.HasValue)
      {
        switch (addressSpaceLock.Value)
        {
          case HardwareAccessLock.IsaBus:
            return TryAcquire(s_isaBusAccessMutex, out guard);
          case HardwareAccessLock.Pci:
            return TryAcquire(s_pciAccessMutex, out guard);
        }
      }

      guard = null;
      return false;
    }

    /// <summary>
    /// Routes a lock kind to the matching public acquire method. Any value other than CPU, IsaBus,
    /// Pci and SMBus throws ArgumentOutOfRangeException.
    /// </summary>
    internal static IDisposable Acquire(HardwareAccessLock accessLock)
    {
      return accessLock switch
      {
        HardwareAccessLock.CPU => AcquireCPUAccess(),
        HardwareAccessLock.IsaBus => AcquireIsaBusAccess(),
        HardwareAccessLock.Pci => AcquirePciAccess(),
        HardwareAccessLock.SMBus => AcquireSMBusAccess(),
        _ => throw new ArgumentOutOfRangeException(nameof(accessLock)),
      };
    }

    /// <summary>
    /// Port I/O, indexed port I/O and SMI calls all share the ISA bus lock, and PCI configuration
    /// uses the PCI lock. Every other space yields null, meaning no lock is assigned.
    /// </summary>
    internal static HardwareAccessLock? GetAddressSpaceLock(DriverHardwareAccessSpace space)
    {
      return space switch
      {
        DriverHardwareAccessSpace.IoPort or
        DriverHardwareAccessSpace.IndexedIoPort or
        DriverHardwareAccessSpace.SmiCall => HardwareAccessLock.IsaBus,
        DriverHardwareAccessSpace.PciConfiguration => HardwareAccessLock.Pci,
        _ => null,
      };
    }

    private static bool TryAcquire(
      WorldMutex mutex,
      out IDisposable? guard)
    {
      // On success the out parameter hands ownership of the guard to the caller. On failure the
      // guard is disposed here and guard is set to null.
      var acquired = new WorldMutexGuard(mutex);

      if (acquired.IsLockAcquired)
      {
        guard = acquired;
        return true;
      }

      acquired.Dispose();
      guard = null;
      return false;
    }

    /// <summary>
    /// Used by the ISA, embedded controller, PCI and CPU acquire methods. It follows the same
    /// contract as AcquireSMBusAccess, with a general timeout message.
    /// </summary>
    private static IDisposable Acquire(WorldMutex mutex)
    {
      var guard = new WorldMutexGuard(mutex);

      if (guard.IsLockAcquired)
      {
        return guard;
      }

      guard.Dispose();
      throw new TimeoutException("The hardware access mutex could not be acquired within the configured timeout.");
    }
  }
}
