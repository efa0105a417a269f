/*
 * Binds system queries in several native libraries: code integrity options from ntdll, performance
 * counters from psapi, the lockdown policy from wldp, file trust checks from wintrust, and event
 * log query, iteration, rendering and closing from wevtapi. Each call fills a structure or buffer
 * the caller passes in.
 */
using System.Runtime.InteropServices;
using CyvoMex.Core.Interop.Windows.Structures;

namespace CyvoMex.Core.Interop.Windows.Native;

public static class NTDLL
{
    /// <summary>
    /// Returns an NTSTATUS, which is 0 on success, so there is no last-error to read.
    /// </summary>
    [DllImport("ntdll.dll")]
    public static extern int NtQuerySystemInformation(
        int systemInformationClass,
        ref SystemCodeIntegrityInformation systemInformation,
        uint systemInformationLength,
        ref uint returnLength);
}

public static class PsApi
{
    /// <summary>
    /// size is the structure's byte size, which the API compares with its Size field.
    /// </summary>
    [DllImport("psapi.dll", SetLastError = true)]
    public static extern bool GetPerformanceInfo(ref PerformanceInformation performanceInformation, uint size);
}

public static class Wldp
{
    [DllImport("wldp.dll")]
    public static extern int WldpGetLockdownPolicy(ref WldpHostInformation hostInformation, ref uint lockdownState, uint lockdownFlags);
}

public static class WinTrust
{
    /// <summary>
    /// Returns 0 when the trust check succeeds and an error code otherwise.
    /// </summary>
    [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
    public static extern uint WinVerifyTrust(IntPtr window, ref Guid actionID, ref WinTrustData data);
}

public static class WevtApi
{
    [DllImport("wevtapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern IntPtr EvtQuery(IntPtr session, string path, string query, int flags);

    /// <summary>
    /// events receives up to eventsSize handles and returned holds the count; each handle is closed
    /// with EvtClose.
    /// </summary>
    [DllImport("wevtapi.dll", SetLastError = true)]
    public static extern bool EvtNext(IntPtr resultSet, int eventsSize, [Out] IntPtr[] events, int timeout, int flags, ref int returned);

    /// <summary>
    /// bufferUsed reports the bytes needed or written, so a buffer that is too small can be resized
    /// and the call retried.
    /// </summary>
    [DllImport("wevtapi.dll", SetLastError = true)]
    public static extern bool EvtRender(
        IntPtr context, IntPtr fragment, int flags, int bufferSize, IntPtr buffer, out int bufferUsed, out int propertyCount);

    [DllImport("wevtapi.dll", SetLastError = true)]
    public static extern bool EvtClose(IntPtr handle);
}
