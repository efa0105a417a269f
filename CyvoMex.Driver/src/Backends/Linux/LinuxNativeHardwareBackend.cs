/*
 * Unpacks a native library from embedded resources into a fresh temporary directory, optionally
 * checks its hash, loads it with dlopen, and binds three exports that create a context, send
 * control requests and destroy the context. Open returns a backend in every case. When a step
 * fails, that backend has no handle and carries an error code, so callers test IsAvailable or read
 * the error from TryControl instead of catching. A working instance owns the context and library
 * handle through LinuxNativeBackendHandle, and Dispose releases them once and can delete the
 * extracted file.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using CyvoMex.Core.Interop.Linux.Native;
using CyvoMex.Core.IO;
using CyvoMex.Driver.Configuration;
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Resources;

namespace CyvoMex.Driver.Backends.Linux;

[ExcludeFromCodeCoverage]
internal sealed class LinuxNativeHardwareBackend : NativeHardwareBackend
{
    /// <summary>
    /// These are the standard dlopen flags: resolve every symbol at load time, so a missing
    /// dependency fails in dlopen rather than at the first call, and keep the library's symbols out
    /// of the global namespace.
    /// </summary>
    private const int RTLD_NOW = 2;
    private const int RTLD_LOCAL = 0;

    /// <summary>
    /// These codes go out through errorCode when the backend cannot serve a request, in the same
    /// parameter that carries native error codes.
    /// </summary>
    private const int ErrorInputOutput = 5;
    private const int ErrorInvalidArgument = 22;
    private const int ErrorFunctionNotImplemented = 38;
    private const int ErrorInvalidLibrary = 80;

    private readonly int _availabilityError;
    private readonly DriverOptions _options;
    private readonly LinuxNativeBackendHandle? _nativeHandle;
    private readonly ControlDelegate? _control;
    /// <summary>
    /// Holds 0 while live and 1 once Dispose has run; it is changed only by Interlocked.Exchange
    /// and read with Volatile.Read.
    /// </summary>
    private int _disposed;

    internal LinuxNativeHardwareBackend(
        DriverOptions options,
        string extractedFilePath,
        LinuxNativeBackendHandle? nativeHandle,
        ControlDelegate? control,
        int availabilityError = 0)
    {
        _options = options;
        _nativeHandle = nativeHandle;
        _control = control;
        _availabilityError = availabilityError;
        ExtractedFilePath = extractedFilePath;
    }

    /// <summary>
    /// True only for an undisposed instance built on Open's success path, because every failure
    /// path passes a null handle and a null delegate.
    /// </summary>
    public override bool IsAvailable =>
        Volatile.Read(ref _disposed) == 0 &&
        _nativeHandle != null &&
        !_nativeHandle.IsInvalid &&
        !_nativeHandle.IsClosed &&
        _control != null;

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

        if (!IsAvailable)
        {
            // Failed instances report the error that Open recorded; a zero value, as on a disposed
            // working instance, becomes ErrorInputOutput.
            errorCode = _availabilityError == 0 ? ErrorInputOutput : _availabilityError;
            return false;
        }

        var referenced = false;
        try
        {
            // The add-ref stops a concurrent Dispose from releasing the handle during the native
            // call. If the handle is already closed, the add-ref throws and the catch reports
            // ErrorInputOutput.
            _nativeHandle!.DangerousAddRef(ref referenced);
            var result = _control!(
                _nativeHandle.DangerousGetHandle(),
                controlCode,
                inputBuffer,
                inputBufferSize,
                outputBuffer,
                outputBufferSize,
                out bytesReturned,
                out errorCode);
            // Any nonzero native return counts as success; bytesReturned and errorCode are
            // whatever the native function wrote.
            return result != 0;
        }
        catch
        {
            bytesReturned = 0;
            errorCode = ErrorInputOutput;
            return false;
        }
        finally
        {
            // Release happens only when the add-ref succeeded, so the count stays balanced even if
            // the add-ref threw.
            if (referenced)
            {
                _nativeHandle!.DangerousRelease();
            }
        }
    }

    public override void Dispose()
    {
        // Only the first caller sees 0 and goes on, so the cleanup runs at most once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        // The handle is disposed before the file it was loaded from is deleted.
        _nativeHandle?.Dispose();
        if (ShouldDeleteExtractedLibrary(_options))
        {
            DeletePrivateLibrary(ExtractedFilePath);
        }
    }

    internal static LinuxNativeHardwareBackend Open(DriverOptions options)
    {
        // Exceptions from extraction, such as the ArgumentException for a bad file name, are not
        // caught here and leave Open.
        var libraryPath = ExtractLibraryToPrivateDirectory(options);
        if (libraryPath is null)
        {
            return new LinuxNativeHardwareBackend(options, string.Empty, null, null, ErrorInputOutput);
        }

        // Each failure still returns a backend with its own code: ErrorInvalidLibrary for dlopen,
        // ErrorFunctionNotImplemented for a missing export, the native error from create, or
        // ErrorInvalidArgument for any exception.
        var libraryHandle = TryDlopen(libraryPath);
        if (libraryHandle == nint.Zero)
        {
            return new LinuxNativeHardwareBackend(options, libraryPath, null, null, ErrorInvalidLibrary);
        }

        LinuxNativeBackendHandle? nativeHandle = null;
        LinuxNativeBackendHandle.DestroyDelegate? destroyDelegate = null;
        nint context = nint.Zero;
        // success becomes true only once a backend owns the context and library handle; until then
        // the finally block releases them. Early returns inside the try also run that block, so a
        // missing export still closes the library.
        var success = false;

        try
        {
            var createPointer = TryDlsym(libraryHandle, "cyvomex_backend_create");
            var controlPointer = TryDlsym(libraryHandle, "cyvomex_backend_control");
            var destroyPointer = TryDlsym(libraryHandle, "cyvomex_backend_destroy");
            if (createPointer == nint.Zero ||
                controlPointer == nint.Zero ||
                destroyPointer == nint.Zero)
            {
                return new LinuxNativeHardwareBackend(options, libraryPath, null, null, ErrorFunctionNotImplemented);
            }

            var createDelegate = Marshal.GetDelegateForFunctionPointer<CreateDelegate>(createPointer);
            var controlDelegate = Marshal.GetDelegateForFunctionPointer<ControlDelegate>(controlPointer);
            destroyDelegate = Marshal.GetDelegateForFunctionPointer<LinuxNativeBackendHandle.DestroyDelegate>(destroyPointer);

            // Create must return nonzero and also write a nonzero context. A zero native error is
            // replaced by ErrorInputOutput, so a failed instance never reports 0.
            var createResult = createDelegate(out context, out var nativeError);
            if (createResult == 0 || context == nint.Zero)
            {
                return new LinuxNativeHardwareBackend(
                    options,
                    libraryPath,
                    null,
                    null,
                    nativeError == 0 ? ErrorInputOutput : nativeError);
            }

            // From here the handle holds the context, library handle and destroy function, so the
            // finally block disposes it instead of taking the manual path.
            nativeHandle = new LinuxNativeBackendHandle(context, libraryHandle, destroyDelegate);
            var backend = new LinuxNativeHardwareBackend(options, libraryPath, nativeHandle, controlDelegate);
            success = true;
            return backend;
        }
        catch
        {
            return new LinuxNativeHardwareBackend(options, libraryPath, null, null, ErrorInvalidArgument);
        }
        finally
        {
            if (!success)
            {
                if (nativeHandle != null)
                {
                    nativeHandle.Dispose();
                }
                else
                {
                    // Without a handle, the context is destroyed if create produced one, and then
                    // the library is closed. dlclose sits in finally, so it runs even if destroy
                    // throws.
                    try
                    {
                        if (context != nint.Zero && destroyDelegate != null)
                        {
                            destroyDelegate(context);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        TryDlclose(libraryHandle);
                    }
                }
            }
        }
    }

    internal static string ExtractLibraryToPrivateDirectory(DriverOptions options)
    {
        var libraryFileName = GetLibraryFileName(options);
        // The name is joined to the temporary directory, so it must be one plain file name.
        // Separators, rooted paths, "." and ".." would point outside that directory.
        if (string.IsNullOrWhiteSpace(libraryFileName) ||
            libraryFileName == "." ||
            libraryFileName == ".." ||
            libraryFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
            libraryFileName.IndexOf('/') >= 0 ||
            libraryFileName.IndexOf('\\') >= 0 ||
            Path.IsPathRooted(libraryFileName))
        {
            throw new ArgumentException("A simple native library file name is required.", nameof(options));
        }

        var temporaryDirectory = SecureTemporaryDirectory.Create("CyvoMex.Driver.Native-");
        var libraryPath = Path.Combine(temporaryDirectory, libraryFileName);
        try
        {
            // Extraction must report success and the written file must match the resource. If
            // either fails, the code deletes the file and returns null, which Open turns into
            // ErrorInputOutput.
            if (ResourceFileExtractor.ExtractResourceFileToFilePath(
                    libraryPath,
                    GetLibraryResourceFileName(options)) &&
                ResourceFileExtractor.ResourceFileMatchesFilePath(
                    libraryPath,
                    GetLibraryResourceFileName(options)))
            {
                var expectedHash = GetExpectedLibraryHash(options);
                // A blank expected hash skips the hash check.
                if (!string.IsNullOrWhiteSpace(expectedHash))
                {
                    DriverDevice.ValidateExtractedFile(libraryPath, expectedHash, nameof(DriverOptions.ExpectedLinuxLibraryHash));
                }

                return libraryPath;
            }
        }
        catch
        {
            // The partial file and its directory are removed before rethrowing.
            DeletePrivateLibrary(libraryPath);
            throw;
        }

        DeletePrivateLibrary(libraryPath);
        return null!;
    }

    internal static void TryDlclose(nint handle)
    {
        if (handle == nint.Zero)
        {
            return;
        }

        try
        {
            // If the LibDl.dlclose binding throws, LibDl.dlcloseLibC is tried, and errors from
            // both are ignored.
            LibDl.dlclose(handle);
        }
        catch
        {
            try
            {
                LibDl.dlcloseLibC(handle);
            }
            catch
            {
            }
        }
    }

    private static void DeletePrivateLibrary(string libraryPath)
    {
        if (string.IsNullOrWhiteSpace(libraryPath))
        {
            return;
        }

        DriverDevice.TryDeleteExtractedFile(libraryPath);
        try
        {
            // This delete is not recursive, so it removes the directory only when it is empty
            // after the file deletion; the IOException from a non-empty directory is ignored.
            Directory.Delete(Path.GetDirectoryName(libraryPath)!);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    private static string GetExpectedLibraryHash(DriverOptions options) => options.ExpectedLinuxLibraryHash;

    private static string GetLibraryFileName(DriverOptions options) => options.LinuxLibraryFileName;

    private static string GetLibraryResourceFileName(DriverOptions options) => options.LinuxLibraryResourceFileName;

    private static bool ShouldDeleteExtractedLibrary(DriverOptions options) => options.DeleteExtractedLinuxLibraryOnDispose;

    private static nint TryDlopen(string libraryPath)
    {
        try
        {
            // A missing library or entry point switches to LibDl.dlopenLibC. Any other error, or a
            // failed fallback, yields zero, which Open treats as a load failure.
            return LibDl.dlopen(libraryPath, RTLD_NOW | RTLD_LOCAL);
        }
        catch (DllNotFoundException)
        {
            try
            {
                return LibDl.dlopenLibC(libraryPath, RTLD_NOW | RTLD_LOCAL);
            }
            catch
            {
                return nint.Zero;
            }
        }
        catch (EntryPointNotFoundException)
        {
            try
            {
                return LibDl.dlopenLibC(libraryPath, RTLD_NOW | RTLD_LOCAL);
            }
            catch
            {
                return nint.Zero;
            }
        }
        catch
        {
            return nint.Zero;
        }
    }

    private static nint TryDlsym(nint handle, string symbol)
    {
        try
        {
            // Any exception retries with LibDl.dlsymLibC. A zero result counts as unresolved, and
            // Open reports ErrorFunctionNotImplemented.
            return LibDl.dlsym(handle, symbol);
        }
        catch
        {
            try
            {
                return LibDl.dlsymLibC(handle, symbol);
            }
            catch
            {
                return nint.Zero;
            }
        }
    }

    /// <summary>
    /// The native create function writes a new context and an error code, and a nonzero return
    /// means success.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int CreateDelegate(out nint context, out int error);

    /// <summary>
    /// TryControl forwards to this signature, passing the context from create as the first
    /// argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int ControlDelegate(
        nint context,
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        out uint bytesReturned,
        out int error);
}
