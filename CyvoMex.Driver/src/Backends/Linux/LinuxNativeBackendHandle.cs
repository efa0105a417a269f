/*
 * Owns a native backend context as a SafeHandle. Releasing it calls the supplied destroy function
 * on the context and then always closes the native library handle, even when destroy throws; in
 * that case the release reports failure.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Driver.Backends.Linux;

internal sealed class LinuxNativeBackendHandle : SafeHandle
{
    private readonly DestroyDelegate _destroy;
    private readonly nint _libraryHandle;

    internal LinuxNativeBackendHandle(
        nint context,
        nint libraryHandle,
        DestroyDelegate destroy)
        : base(nint.Zero, true)
    {
        // A zero context is rejected, because zero is also what IsInvalid treats as no handle.
        if (context == nint.Zero)
        {
            throw new ArgumentException("A native backend context is required.", nameof(context));
        }

        _destroy = destroy ?? throw new ArgumentNullException(nameof(destroy));
        _libraryHandle = libraryHandle;
        SetHandle(context);
    }

    public override bool IsInvalid => handle == nint.Zero;

    protected override bool ReleaseHandle()
    {
        try
        {
            // The context is destroyed before the library handle is closed in finally.
            _destroy(handle);
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            LinuxNativeHardwareBackend.TryDlclose(_libraryHandle);
        }
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DestroyDelegate(nint context);
}
