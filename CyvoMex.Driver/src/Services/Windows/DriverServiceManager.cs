/*
 * Manages a demand-start kernel-driver service through the Service Control Manager. It confirms
 * that an existing service is stopped and is a kernel driver, points it at the driver file or
 * creates it, and starts it; on request it later stops and deletes it. Each entry point opens its
 * own manager and service handles and closes them in finally blocks. Status is read by sending an
 * interrogate control, so some control errors count as valid readings. Installing and the
 * pre-install check retry for up to 2500 ms while a service is marked for deletion, and stopping
 * polls for up to 2500 ms.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using CyvoMex.Core.Interop.Windows.Native;
using CyvoMex.Driver.Interop.Platform.Windows.Structures;

namespace CyvoMex.Driver.Services.Windows
{
  /// <summary>
  /// Owns a manually started kernel-driver service. It does not stop or delete a driver it did not create.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal static class DriverServiceManager
  {
    private const uint ServiceStopped = 0x00000001;
    private const uint ServiceRunning = 0x00000004;
    private const uint ServiceControlInterrogate = 0x00000004;
    private const uint ServiceInterrogateAccess = 0x00000080;
    private const int ServiceCannotAcceptControl = 1061;
    private const int ServiceInvalidControl = 1052;
    private const int ServiceMarkedForDelete = 1072;
    /// <summary>
    /// Both retry budgets are 2500 ms, polled every 50 ms.
    /// </summary>
    private const int RegistrationTimeoutMilliseconds = 2500;
    private const int RegistrationPollIntervalMilliseconds = 50;
    private const int StopTimeoutMilliseconds = 2500;
    private const int StopPollIntervalMilliseconds = 50;

    /// <summary>
    /// Returns when the service is missing (error 1060), or when it is stopped and is a kernel
    /// driver; otherwise it throws. Example: if each lookup fails with the marked-for-delete error,
    /// the lookup repeats every 50 ms, and once 2500 ms have passed it throws with that error.
    /// </summary>
    internal static void RequireStoppedOrAbsent(string serviceName)
    {
      var stopwatch = Stopwatch.StartNew();

      while (true)
      {
        if (TryGetStatus(serviceName, out var status, out var error))
        {
          // RequireStoppedDriver throws for a running, pending or non-driver service, so a
          // successful status read ends the loop either way.
          RequireStoppedDriver(serviceName, status);
          return;
        }

        if (error == 1060)
        {
          return;
        }

        if (error != ServiceMarkedForDelete || stopwatch.ElapsedMilliseconds >= RegistrationTimeoutMilliseconds)
        {
          throw new Win32Exception(error, "Could not verify the state of driver service '" + serviceName + "'.");
        }

        Thread.Sleep(RegistrationPollIntervalMilliseconds);
      }
    }

    internal static void InstallAndStart(string serviceName, string displayName, string driverFullPath, out bool createdService)
    {
      createdService = false;

      // The file is checked once, before the retry loop; the loop does not check it again.
      if (!File.Exists(driverFullPath))
      {
        throw new FileNotFoundException("Driver file was not found.", driverFullPath);
      }

      var stopwatch = Stopwatch.StartNew();

      while (true)
      {
        try
        {
          InstallAndStartOnce(serviceName, displayName, driverFullPath, out createdService);
          return;
        }
        catch (Win32Exception exception) when (exception.NativeErrorCode == ServiceMarkedForDelete)
        {
          // Only the marked-for-delete error is retried. Any other exception propagates at once,
          // and createdService is reset because the failed attempt left nothing created.
          createdService = false;

          if (stopwatch.ElapsedMilliseconds >= RegistrationTimeoutMilliseconds)
          {
            throw new Win32Exception(ServiceMarkedForDelete, "Driver service '" + serviceName + "' is marked for deletion. The driver must stop and all service handles must close.");
          }

          Thread.Sleep(RegistrationPollIntervalMilliseconds);
        }
      }
    }

    /// <summary>
    /// Returns true when the service is absent, or when it ends up stopped and, if deletion was
    /// asked for, deleted or already marked for deletion. A failure to open the manager, open the
    /// service with the requested rights, or stop the service yields false rather than an
    /// exception.
    /// </summary>
    internal static bool TryRelease(string serviceName, bool stopService, bool deleteService)
    {
      var manager = AdvApi32.OpenSCManager(null, null, AdvApi32.ScManagerConnect);
      if (manager == IntPtr.Zero) return false;

      try
      {
        // Stop and delete rights are requested only when needed, so a plain stopped check asks for
        // fewer rights.
        var desiredAccess = ServiceInterrogateAccess | AdvApi32.ServiceQueryStatus;
        if (stopService) desiredAccess |= AdvApi32.ServiceStop;
        if (deleteService) desiredAccess |= AdvApi32.ServiceDelete;

        var service = AdvApi32.OpenService(manager, serviceName, desiredAccess);
        if (service == IntPtr.Zero)
        {
          return Marshal.GetLastWin32Error() == 1060;
        }

        try
        {
          // Without stopService this only checks that the service is already stopped. Deletion is
          // attempted only after the service is stopped.
          if (!(stopService ? TryStop(service) : IsStopped(service))) return false;

          // The last error is read right after DeleteService fails, so a service already marked
          // for deletion still counts as success.
          return !deleteService ||
            AdvApi32.DeleteService(service) ||
            Marshal.GetLastWin32Error() == ServiceMarkedForDelete;
        }
        finally { AdvApi32.CloseServiceHandle(service); }
      }
      finally { AdvApi32.CloseServiceHandle(manager); }
    }

    /// <summary>
    /// Reports false with the Win32 error when the manager or the service cannot be opened. A
    /// missing service therefore reaches RequireStoppedOrAbsent as error 1060.
    /// </summary>
    internal static bool TryGetStatus(string serviceName, out ServiceStatus status, out int error)
    {
      status = default(ServiceStatus);

      var manager = AdvApi32.OpenSCManager(null, null, AdvApi32.ScManagerConnect);
      if (manager == IntPtr.Zero)
      {
        error = Marshal.GetLastWin32Error();
        return false;
      }

      try
      {
        var service = AdvApi32.OpenService(
          manager,
          serviceName,
          ServiceInterrogateAccess | AdvApi32.ServiceQueryStatus
        );

        if (service == IntPtr.Zero)
        {
          error = Marshal.GetLastWin32Error();
          return false;
        }

        try { return TryGetStatus(service, out status, out error); }
        finally { AdvApi32.CloseServiceHandle(service); }
      }
      finally { AdvApi32.CloseServiceHandle(manager); }
    }

    private static void InstallAndStartOnce(string serviceName, string displayName, string driverFullPath, out bool createdService)
    {
      createdService = false;

      // Create-service rights are requested because the service may not exist yet.
      var manager = AdvApi32.OpenSCManager(null, null, AdvApi32.ScManagerCreateService | AdvApi32.ScManagerConnect);
      if (manager == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenSCManager failed");

      try
      {
        var service = AdvApi32.OpenService(
          manager,
          serviceName,
          ServiceInterrogateAccess |
            AdvApi32.ServiceStart |
            AdvApi32.ServiceQueryStatus |
            AdvApi32.ChangeConfig
        );
        int error;

        if (service != IntPtr.Zero)
        {
          try
          {
            if (!TryGetStatus(service, out var status, out error))
            {
              throw new Win32Exception(error, "Could not verify the state of driver service '" + serviceName + "'.");
            }

            // The service is reconfigured and started only after this check passes. A running,
            // pending or non-driver service ends the install with an exception.
            RequireStoppedDriver(serviceName, status);

            // Only the binary path and display name change; type, start mode and error control are
            // kept.
            UpdateExistingServiceConfig(service, displayName, driverFullPath);
            Start(service, serviceName);
            return;
          }
          finally { AdvApi32.CloseServiceHandle(service); }
        }

        // Read directly after OpenService fails. Only a missing service (1060) leads on to
        // creation; any other error throws.
        error = Marshal.GetLastWin32Error();
        if (error != 1060)
        {
          throw new Win32Exception(error, "OpenService failed");
        }

        // The new service is registered as a demand-start kernel driver with normal error control,
        // and its handle has only query and start rights.
        service = AdvApi32.CreateService(
          manager,
          serviceName,
          displayName,
          AdvApi32.ServiceQueryStatus |
            AdvApi32.ServiceStart,
          AdvApi32.SERVICE_KERNEL_DRIVER,
          AdvApi32.ServiceDemandStart,
          AdvApi32.ServiceErrorNormal,
          driverFullPath,
          null,
          IntPtr.Zero,
          null,
          null,
          null
        );

        if (service == IntPtr.Zero)
        {
          throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateService failed");
        }

        // Set before Start, so a start failure still leaves true in the caller's out variable.
        createdService = true;
        try { Start(service, serviceName); }
        finally { AdvApi32.CloseServiceHandle(service); }
      }
      finally { AdvApi32.CloseServiceHandle(manager); }
    }

    private static void Start(IntPtr service, string serviceName)
    {
      if (!AdvApi32.StartService(service, 0, null))
      {
        var error = Marshal.GetLastWin32Error();
        // A start refused with 1056 gets its own message, because some image other than
        // driverFullPath may already be loaded.
        throw new Win32Exception(error, error == 1056 ? "Driver service '" + serviceName + "' is already running. The loaded image was not verified." : "StartService failed for driver service '" + serviceName + "'.");
      }
    }

    private static void RequireStoppedDriver(string serviceName, ServiceStatus status)
    {
      // Any state other than stopped, including start or stop pending, is rejected with error
      // 1056. The kernel-driver type check runs only for services that are stopped.
      if (status.CurrentState != ServiceStopped)
      {
        throw new Win32Exception(
          1056,
          "Driver service '" + serviceName + "' is active or changing state. The loaded image was not verified."
        );
      }

      if (status.ServiceType != AdvApi32.SERVICE_KERNEL_DRIVER)
      {
        throw new Win32Exception(ServiceInvalidControl, "Service '" + serviceName + "' is not a kernel driver service.");
      }
    }

    /// <summary>
    /// Sends one STOP. The call succeeds at once if the service reports stopped, or if the control
    /// fails with 1062, which is treated as not running. Example: a STOP that returns a pending
    /// state, or fails with 1061, leads into WaitForStoppedService; any other failure returns
    /// false.
    /// </summary>
    private static bool TryStop(IntPtr service)
    {
      var stopRequested = TryControlService(service, AdvApi32.ControlStop, out var status, out var error);

      if (error == 1062 || stopRequested && status.CurrentState == ServiceStopped)
      {
        return true;
      }

      if (!stopRequested && error != ServiceCannotAcceptControl) return false;
      return WaitForStoppedService(service, stopRequested);
    }

    private static bool IsStopped(IntPtr service)
    {
      ServiceStatus status;
      int error;
      // A failed interrogate with error 1062 still counts as stopped, because TryGetStatus accepts
      // that error as a reading.
      return TryGetStatus(service, out status, out error) &&
        (status.CurrentState == ServiceStopped || error == 1062);
    }

    // Sending another STOP to a STOP_PENDING service returns ERROR_SERVICE_CANNOT_ACCEPT_CTRL.
    // Poll until the service stops or the wait times out; a new STOP is only sent if the service
    // is observed running and no stop request has succeeded yet.
    private static bool WaitForStoppedService(IntPtr service, bool stopRequested)
    {
      var stopwatch = System.Diagnostics.Stopwatch.StartNew();

      // With the 2500 ms budget and 50 ms sleeps, about fifty status reads happen before false is
      // returned. A failed status read ends the wait at once.
      while (stopwatch.ElapsedMilliseconds < StopTimeoutMilliseconds)
      {
        ServiceStatus status;
        int error;

        if (!TryGetStatus(service, out status, out error))
        {
          return false;
        }

        if (status.CurrentState == ServiceStopped || error == 1062)
        {
          return true;
        }

        if (status.CurrentState == ServiceRunning && !stopRequested)
        {
          stopRequested = TryControlService(service, AdvApi32.ControlStop, out status, out error);

          if (error == 1062 || stopRequested && status.CurrentState == ServiceStopped)
          {
            return true;
          }

          if (!stopRequested && error != ServiceCannotAcceptControl)
          {
            return false;
          }
        }

        Thread.Sleep(StopPollIntervalMilliseconds);
      }

      return false;
    }

    // SERVICE_CONTROL_INTERROGATE is defined by Windows to query status.
    private static bool TryGetStatus(IntPtr service, out ServiceStatus status, out int error)
    {
      // Errors 1052, 1061 and 1062 count as successful reads alongside a successful interrogate.
      // Callers that see 1062 treat the service as stopped from the error itself rather than from
      // CurrentState.
      return TryControlService(service, ServiceControlInterrogate, out status, out error) ||
        error == ServiceInvalidControl ||
        error == ServiceCannotAcceptControl ||
        error == 1062;
    }

    private static unsafe bool TryControlService(IntPtr service, uint control, out ServiceStatus status, out int error)
    {
      // The status struct lives on the stack, so its address can be passed as the buffer without
      // pinning. It is copied out whether or not the call succeeded.
      var result = new ServiceStatus();
      var controlled = AdvApi32.ControlService(service, control, new IntPtr(&result));
      error = controlled ? 0 : Marshal.GetLastWin32Error();
      status = result;
      return controlled;
    }

    private static void UpdateExistingServiceConfig(IntPtr service, string displayName, string driverFullPath)
    {
      // unchecked((uint)-1) is 0xFFFFFFFF, the SERVICE_NO_CHANGE value, so ChangeServiceConfig
      // leaves type, start mode and error control as they are.
      var keepType = unchecked((uint)-1);
      var keepStart = unchecked((uint)-1);
      var keepErrorControl = unchecked((uint)-1);

      // The null and zero arguments leave the load-order group, tag, dependencies, account and
      // password unchanged.
      if (AdvApi32.ChangeServiceConfig(
        service,
        keepType,
        keepStart,
        keepErrorControl,
        driverFullPath,
        null,
        IntPtr.Zero,
        null,
        null,
        null,
        displayName
      )) return;

      throw new Win32Exception(Marshal.GetLastWin32Error(), "ChangeServiceConfig failed");
    }
  }
}
