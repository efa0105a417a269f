/*
 * Binds the Service Control Manager calls that install, reconfigure, start, stop and delete a
 * service, with constants for a demand-start kernel driver, and RegGetValueW for reading one
 * 32-bit registry value. A service handle comes from OpenService or CreateService on a manager
 * handle from OpenSCManager, and each of these handles is closed with CloseServiceHandle.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Core.Interop.Windows.Native;

/// <summary>
/// Service Control Manager calls and the registry value read, with the access rights and service
/// settings they take.
/// </summary>
public static class AdvApi32
{
    public const uint ScManagerConnect = 0x0001;
    public const uint ScManagerCreateService = 0x0002;
    /// <summary>
    /// ChangeConfig has the same value, 0x0002, as ScManagerCreateService; the first is a right on
    /// service handles, the second a right on manager handles.
    /// </summary>
    public const uint ChangeConfig = 0x0002;
    public const uint ServiceQueryStatus = 0x0004;
    public const uint ServiceStart = 0x0010;
    public const uint ServiceStop = 0x0020;
    /// <summary>
    /// The standard DELETE right, which DeleteService needs on the service handle.
    /// </summary>
    public const uint ServiceDelete = 0x00010000;
    public const uint SERVICE_KERNEL_DRIVER = 0x00000001;
    public const uint ServiceDemandStart = 0x00000003;
    public const uint ServiceErrorNormal = 0x00000001;
    /// <summary>
    /// Control code given to ControlService to ask a running service to stop.
    /// </summary>
    public const uint ControlStop = 0x00000001;

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenSCManagerW")]
    public static extern IntPtr OpenSCManager(string? machineName, string? databaseName, uint desiredAccess);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenServiceW")]
    public static extern IntPtr OpenService(IntPtr manager, string serviceName, uint desiredAccess);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateServiceW")]
    public static extern IntPtr CreateService(
        IntPtr manager,
        string serviceName,
        string displayName,
        uint desiredAccess,
        uint serviceType,
        uint startType,
        uint errorControl,
        string binaryPathName,
        string? loadOrderGroup,
        IntPtr tagId,
        string? dependencies,
        string? serviceStartName,
        string? password);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "ChangeServiceConfigW")]
    public static extern bool ChangeServiceConfig(
        IntPtr service,
        uint serviceType,
        uint startType,
        uint errorControl,
        string? binaryPathName,
        string? loadOrderGroup,
        IntPtr tagId,
        string? dependencies,
        string? serviceStartName,
        string? password,
        string? displayName);

    /// <summary>
    /// argumentCount gives the length of arguments; 0 with null starts the service without
    /// arguments.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "StartServiceW")]
    public static extern bool StartService(IntPtr service, uint argumentCount, string[]? arguments);

    /// <summary>
    /// serviceStatus is a raw pointer to a buffer that receives the service's status.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool ControlService(IntPtr service, uint control, IntPtr serviceStatus);

    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool DeleteService(IntPtr service);

    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern bool CloseServiceHandle(IntPtr handle);

    /// <summary>
    /// No SetLastError here, because RegGetValueW returns its Win32 error code directly and returns
    /// 0 on success. dataSize goes in as the buffer size, 4 bytes for this uint binding, and comes
    /// back as the number of bytes written.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegGetValueW")]
    public static extern int RegGetValue(
        IntPtr key,
        string subKey,
        string valueName,
        uint flags,
        ref uint valueType,
        ref uint data,
        ref uint dataSize);
}
