/*
 * Loads the kernel driver on Windows and exposes its device to control requests. TryOpen runs
 * under a lifecycle lock. It checks that no service or device is already present, extracts and
 * validates the driver file, installs and starts the service, opens the device and runs
 * DriverAPI.TryInitialize. Every failure feeds the diagnostic collector and undoes what this call
 * set up. An owning backend releases the service and the file on Dispose as DriverOptions directs,
 * while a borrowed one only wraps a handle it never closes.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using CyvoMex.Core.Extensions;
using CyvoMex.Driver.Configuration;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.API;
using CyvoMex.Driver.Diagnostics.Windows;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Interop.Platform.Windows.Structures;
using CyvoMex.Driver.Logging;
using CyvoMex.Driver.Models;
using CyvoMex.Driver.Services.Windows;
using CyvoMex.Driver.Synchronization.Windows;
using CyvoMex.Core.Interop.Windows.Native;
using CyvoMex.Core.Interop.Windows.Utilities;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using Enums = CyvoMex.Core.Interop.Windows.Enums;

namespace CyvoMex.Driver.Backends.Windows;

[ExcludeFromCodeCoverage]
internal sealed class WindowsNativeHardwareBackend : NativeHardwareBackend
{
    private const int PathNotFound = 3;

    private readonly DriverOptions? _options;
    private readonly SafeFileHandle _handle;
    /// <summary>
    /// True only for backends built by TryOpen. Borrow passes false and leaves _options null, so
    /// Dispose must return before it reads the options.
    /// </summary>
    private readonly bool _ownsLifecycle;
    private bool _disposed;

    private WindowsNativeHardwareBackend(
        DriverOptions? options,
        SafeFileHandle handle,
        string extractedDriverPath,
        bool ownsLifecycle)
    {
        _options = options;
        _handle = handle;
        _ownsLifecycle = ownsLifecycle;
        ExtractedFilePath = extractedDriverPath;
    }

    /// <summary>
    /// Also false for a borrowed handle that its owner has closed; TryControl then reports an error
    /// without calling the driver.
    /// </summary>
    public override bool IsAvailable => !_disposed && !_handle.IsInvalid && !_handle.IsClosed;
    public override string ExtractedFilePath { get; }

    public override bool TryControl(
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        out uint bytesReturned,
        out int errorCode)
    {
        bytesReturned = 0;
        errorCode = 0;

        // Returns error code 433 instead of calling DeviceIoControl on a disposed, invalid or
        // closed handle.
        if (!IsAvailable)
        {
            errorCode = 433;
            return false;
        }

        // A synchronous call: no overlapped structure is passed, so it returns only after the
        // driver completes the request.
        var succeeded = Kernel32.DeviceIoControl(
            _handle,
            controlCode,
            inputBuffer,
            inputBufferSize,
            outputBuffer,
            outputBufferSize,
            ref bytesReturned,
            nint.Zero);

        // The last error is read straight after the call, before other interop can overwrite it;
        // success always reports 0.
        errorCode = succeeded ? 0 : Marshal.GetLastWin32Error();
        return succeeded;
    }

    internal static bool TryOpen(
        DriverOptions options,
        out WindowsNativeHardwareBackend? backend,
        out DriverIoctlFailure? failure)
    {
        backend = null;
        failure = null;
        WindowsDriverDiagnosticStore.Reset();

        var extractedDriverPath = Path.GetFullPath(options.DriverFileName);
        var diagnosticCollector = new WindowsDriverDiagnosticCollector(options, extractedDriverPath);
        SafeFileHandle? handle = null;
        var createdService = false;
        var startedService = false;
        var extractedDriver = false;

        // Held until the method returns, including through the catch block, so cleanup after a
        // failure also runs under the lock.
        using var _ = WindowsDriverLifecycleLock.Acquire();
        try
        {
            // These checks run before extraction, so a service or device that is already present
            // stops the open before anything is written or installed.
            DriverServiceManager.RequireStoppedOrAbsent(options.ServiceName);
            RequireAbsentDevice(options.DevicePath);
            DriverDevice.EnsureDriverExtractionPathIsSafe(extractedDriverPath);
            DriverDevice.ExtractDriver(options, extractedDriverPath);
            extractedDriver = true;

            // The validated source stays open for the whole service start and is disposed before
            // the device is opened.
            using (var validatedSource = DriverDevice.OpenValidatedDriver(
                       options,
                       extractedDriverPath))
            {
                StartDriverService(
                    options,
                    extractedDriverPath,
                    diagnosticCollector,
                    out createdService);
                // Set only after InstallAndStart returns. Because out passes by reference, any
                // value InstallAndStart wrote to createdService before throwing is already visible
                // to the cleanup in catch.
                startedService = true;
            }

            handle = SafeFileHandler.OpenSafeFileHandle(options.DevicePath);
            // An invalid handle becomes a Win32Exception, so the catch path records the native
            // error and the service status.
            if (handle.IsInvalid)
            {
                throw new Win32Exception(
                    Marshal.GetLastWin32Error(),
                    $"OpenSafeFileHandle failed for {options.DevicePath}");
            }

            backend = new WindowsNativeHardwareBackend(
                options,
                handle,
                extractedDriverPath,
                true);

            // An initialization failure is returned rather than thrown: the collector gets the
            // result, the service is torn down, and failure stays set for the caller.
            if (!DriverAPI.TryInitialize(
                    backend,
                    out DriverInitializationResult initialization,
                    out failure))
            {
                diagnosticCollector.SetInitializationResult(initialization);
                diagnosticCollector.Complete(false, failure?.ToString() ?? "Driver initialization failed.");
                CleanupFailedOpen(options, handle, extractedDriverPath, createdService, startedService);
                backend = null;
                return false;
            }

            diagnosticCollector.SetInitializationResult(initialization);
            diagnosticCollector.Complete(true, string.Empty);
            return true;
        }
        catch (Exception ex)
        {
            // Only Win32 errors get the native code and a fresh service status query; if the query
            // fails, its error is recorded instead.
            if (ex is Win32Exception win32)
            {
                diagnosticCollector.SetNativeErrorCode(win32.NativeErrorCode);
                if (DriverServiceManager.TryGetStatus(
                        options.ServiceName,
                        out ServiceStatus status,
                        out int statusError))
                {
                    diagnosticCollector.SetServiceStatus(status);
                }
                else
                {
                    diagnosticCollector.SetServiceStatusQueryError(statusError);
                }
            }

            diagnosticCollector.Complete(false, ex.FullExceptionString());
            // Cleanup runs before the rethrow, and throw; keeps the original stack trace.
            CleanupFailedOpen(options, handle, extractedDriverPath, createdService, startedService);
            // No service was created or started, so the file this call extracted is removed here.
            if (extractedDriver &&
                !createdService &&
                !startedService &&
                options.DeleteExtractedDriverOnDispose)
            {
                DriverDevice.TryDeleteExtractedFile(extractedDriverPath);
            }

            backend = null;
            failure = null;
            throw;
        }
    }

    /// <summary>
    /// Creates a backend with no options and an empty path, so its Dispose only marks it disposed
    /// and leaves the handle open.
    /// </summary>
    internal static WindowsNativeHardwareBackend Borrow(SafeFileHandle handle)
    {
        ArgumentNullException.ThrowIfNull(handle);
        return new WindowsNativeHardwareBackend(null, handle, string.Empty, false);
    }

    private static void RequireAbsentDevice(string devicePath)
    {
        // Opens the device with no access rights and every share mode, only to learn whether the
        // device name exists.
        using var probe = SafeFileHandler.OpenSafeFileHandle(
            devicePath,
            Enums.DesiredAccess.GENERIC_NONE,
            Enums.FileShareMode.All,
            nint.Zero,
            Enums.FileCreationDisposition.OpenExisting,
            default(Enums.FileFlagsAndAttributes),
            nint.Zero);

        // A valid probe means a driver already serves this path, and that image was never verified
        // by this call, so opening stops here.
        if (!probe.IsInvalid)
        {
            throw new Win32Exception(
                Constants.ERROR_SERVICE_ALREADY_RUNNING,
                $"A driver already owns '{devicePath}'. The loaded image was not verified.");
        }

        // Only file-not-found (2) and path-not-found (3) prove the device is absent; any other
        // error leaves its state unknown and stops the open.
        var error = Marshal.GetLastWin32Error();
        const int fileNotFound = 2;
        if (error != fileNotFound && error != PathNotFound)
        {
            throw new Win32Exception(
                error,
                $"Could not verify that '{devicePath}' is absent.");
        }
    }

    private static void StartDriverService(
        DriverOptions options,
        string driverPath,
        WindowsDriverDiagnosticCollector diagnostics,
        out bool createdService)
    {
        // Driver-file diagnostics are captured before installation, so they exist even if
        // installation throws.
        diagnostics.CaptureDriverFile();
        DriverServiceManager.InstallAndStart(
            options.ServiceName,
            options.DisplayName,
            driverPath,
            out createdService);
    }

    private static void CleanupFailedOpen(
        DriverOptions options,
        SafeFileHandle? handle,
        string driverPath,
        bool createdService,
        bool startedService)
    {
        try
        {
            // The handle is closed first, and any exception is swallowed so that service cleanup
            // still runs.
            handle?.Dispose();
        }
        catch
        {
        }

        // If this call neither created nor started the service, nothing in the service manager
        // belongs to it, so it is left alone.
        if (!createdService && !startedService)
        {
            return;
        }

        try
        {
            // Stopping is allowed only if this call started the service. For example, a service
            // that was created but not started passes mayStop false, so it may be deleted but is
            // not stopped.
            CleanupDriverService(options, driverPath, startedService);
        }
        catch (Exception ex)
        {
            DriverLog.Error("Windows driver cleanup failed.", ex);
        }
    }

    public override void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set before any other work, so a second call never repeats cleanup, even if the first one
        // threw.
        _disposed = true;
        if (!_ownsLifecycle)
        {
            return;
        }

        // The device handle is closed before the service is released, so this backend holds no
        // open handle to the driver during release.
        _handle.Dispose();
        try
        {
            using var _ = WindowsDriverLifecycleLock.Acquire();
            // _options is non-null here, because only TryOpen creates owning backends and it
            // always passes options.
            CleanupDriverService(_options!, ExtractedFilePath, true);
        }
        catch (Exception ex)
        {
            DriverLog.Error("Windows driver cleanup failed.", ex);
        }
    }

    private static void CleanupDriverService(
        DriverOptions options,
        string driverPath,
        bool mayStop = true)
    {
        if (!options.StopServiceOnDispose &&
            !options.DeleteServiceOnDispose &&
            !options.DeleteExtractedDriverOnDispose)
        {
            return;
        }

        // If the release fails, it warns and returns early, so the extracted file is deleted only
        // after a successful release.
        if (!DriverServiceManager.TryRelease(
                options.ServiceName,
                mayStop && options.StopServiceOnDispose,
                options.DeleteServiceOnDispose))
        {
            DriverLog.Warn(
                $"SCM cleanup did not complete for driver service '{options.ServiceName}'.");
            return;
        }

        if (options.DeleteExtractedDriverOnDispose)
        {
            DriverDevice.TryDeleteExtractedFile(driverPath);
        }
    }
}
