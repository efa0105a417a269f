/*
 * Binds kernel32 calls that open a device by path, send device control codes with raw input and
 * output buffers, and read the memory status. It also has a helper that packs those control codes,
 * for example device type 0x22, function 0x800, Buffered, Any gives 0x00222000.
 */
using System.Runtime.InteropServices;
using CyvoMex.Core.Interop.Windows.Enums;
using CyvoMex.Core.Interop.Windows.Structures;
using Microsoft.Win32.SafeHandles;

namespace CyvoMex.Core.Interop.Windows.Native;

public static class Kernel32
{
    /// <summary>
    /// Packs a device control code as the CTL_CODE macro does: device type in bits 16-31, access
    /// in 14-15, function in 2-13 and method in 0-1.
    /// </summary>
    public static uint CtlCode(uint deviceType, uint function, IoControlMethod method, IoControlAccess access) =>
        (deviceType << 16) | ((uint)access << 14) | (function << 2) | (uint)method;

    /// <summary>
    /// Buffers are raw pointers with byte sizes. bytesReturned receives the number of output bytes
    /// written, and an overlapped pointer of zero makes the call synchronous.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool DeviceIoControl(
        SafeFileHandle device,
        uint controlCode,
        nint inputBuffer,
        uint inputBufferSize,
        nint outputBuffer,
        uint outputBufferSize,
        ref uint bytesReturned,
        nint overlapped);

    /// <summary>
    /// On failure the returned SafeFileHandle is invalid and the error is read with
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
    public static extern SafeFileHandle CreateFile(
        string fileName,
        DesiredAccess desiredAccess,
        FileShareMode shareMode,
        nint securityAttributes,
        FileCreationDisposition creationDisposition,
        FileFlagsAndAttributes flagsAndAttributes,
        nint templateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx buffer);
}
