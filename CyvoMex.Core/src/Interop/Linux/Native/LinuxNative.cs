/*
 * Binds the libc calls that open a device path, send ioctl requests to it and close it, and binds
 * the dynamic-loader calls twice: from libdl.so.2 and, under separate names, from libc.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Core.Interop.Linux.Native;

public static class LibC
{
    /// <summary>
    /// Close-on-exec flag, ORed into open's flags so that programs started through exec do not
    /// inherit the descriptor.
    /// </summary>
    public const int O_CLOEXEC = 0x80000;

    [DllImport("libc", SetLastError = true)]
    public static extern int open(string path, int flags);

    /// <summary>
    /// The byte array is passed as a pointer to its data, so the request can read and fill it in
    /// place.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    public static extern int ioctl(int descriptor, nuint request, byte[] argument);

    [DllImport("libc", SetLastError = true)]
    public static extern int close(int descriptor);
}

/// <summary>
/// The dynamic loader, from libdl.so.2 and, where libdl is folded into the C library, from libc.
/// </summary>
public static class LibDl
{
    [DllImport("libdl.so.2")]
    public static extern nint dlopen(string fileName, int flags);

    [DllImport("libdl.so.2")]
    public static extern nint dlsym(nint handle, string symbol);

    [DllImport("libdl.so.2")]
    public static extern int dlclose(nint handle);

    [DllImport("libc", EntryPoint = "dlopen")]
    public static extern nint dlopenLibC(string fileName, int flags);

    [DllImport("libc", EntryPoint = "dlsym")]
    public static extern nint dlsymLibC(nint handle, string symbol);

    [DllImport("libc", EntryPoint = "dlclose")]
    public static extern int dlcloseLibC(nint handle);
}
