/*
 * Holds the settings for opening and later tearing down the hardware driver. It has fixed names
 * and paths for the Windows service, device and driver files and for the Linux library, plus
 * disposal flags and expected hashes that callers may change.
 */
using CyvoMex.Driver.Integrity;

namespace CyvoMex.Driver.Configuration;

/// <summary>
/// Configures how a driver is opened.
/// </summary>
public sealed class DriverOptions
{
    public string ServiceName { get; internal set; } = "HAWK";
    public string DisplayName { get; internal set; } = "HAWK";
    public string DevicePath { get; internal set; } = "\\\\?\\GLOBALROOT\\Device\\HAWK";
    /// <summary>
    /// WindowsNativeHardwareBackend.TryOpen passes this through Path.GetFullPath, so a bare file
    /// name resolves against the process's current directory.
    /// </summary>
    public string DriverFileName { get; internal set; } = "HAWK.sys";
    public string DriverResourceFileName { get; internal set; } = "HAWK.sys.gz";
    public string? LogFilePath { get; set; }
    /// <summary>
    /// Works together with DeleteServiceOnDispose and DeleteExtractedDriverOnDispose; when all
    /// three are false, cleanup leaves both the service and the extracted file untouched.
    /// </summary>
    public bool StopServiceOnDispose { get; set; } = true;
    public bool DeleteExtractedDriverOnDispose { get; set; } = true;
    public bool DeleteServiceOnDispose { get; set; } = true;
    public string ExpectedDriverHash { get; set; } = EmbeddedDriverIntegrity.ExpectedDriverHash;
    public string LinuxLibraryFileName { get; internal set; } = "libCyvoMex.NativeHardware.so";
    public string LinuxLibraryResourceFileName { get; internal set; } = "libCyvoMex.NativeHardware.so.gz";
    public bool DeleteExtractedLinuxLibraryOnDispose { get; set; } = true;
    public string ExpectedLinuxLibraryHash { get; set; } = string.Empty;
}
