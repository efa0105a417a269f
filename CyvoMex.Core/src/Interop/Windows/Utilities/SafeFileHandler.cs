using CyvoMex.Core.Interop.Windows.Enums;
using CyvoMex.Core.Interop.Windows.Native;
using Microsoft.Win32.SafeHandles;

namespace CyvoMex.Core.Interop.Windows.Utilities;

public static class SafeFileHandler
{
    /// <summary>
    /// Opens an existing file or device for reading and writing. The handle may be invalid; the
    /// caller reads the Win32 error then.
    /// </summary>
    public static SafeFileHandle OpenSafeFileHandle(string path) =>
        OpenSafeFileHandle(
            path,
            DesiredAccess.GENERIC_READ | DesiredAccess.GENERIC_WRITE,
            FileShareMode.Read | FileShareMode.Write,
            nint.Zero,
            FileCreationDisposition.OpenExisting,
            FileFlagsAndAttributes.Normal,
            nint.Zero);

    public static SafeFileHandle OpenSafeFileHandle(
        string path,
        DesiredAccess desiredAccess,
        FileShareMode shareMode,
        nint securityAttributes,
        FileCreationDisposition creationDisposition,
        FileFlagsAndAttributes flagsAndAttributes,
        nint templateFile) =>
        Kernel32.CreateFile(path, desiredAccess, shareMode, securityAttributes, creationDisposition, flagsAndAttributes, templateFile);
}
