/*
 * Runs work on the calling thread as SYSTEM. The token is taken from winlogon.exe, a SYSTEM
 * process: SeDebugPrivilege is enabled so an elevated caller may open it, its token is duplicated
 * as an impersonation token and the work runs under WindowsIdentity.RunImpersonated(Async), so it
 * can read and delete keys and files that only SYSTEM may touch. Without elevation no such token
 * can be had, and the work runs as the current user.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.Win32;

public static class ImpersonateUser
{
    private const uint ProcessQueryLimitedInformation = 0x1000;
    private const uint TokenDuplicate = 0x0002;
    private const uint TokenQuery = 0x0008;
    private const uint TokenAllAccess = 0xF01FF;
    private const int SecurityImpersonation = 2;
    private const int TokenImpersonation = 2;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
        int impersonationLevel, int tokenType, out SafeAccessTokenHandle newToken);

    public static async Task RunImpersonatedSystemAsync(Func<Task> action)
    {
        using SafeAccessTokenHandle? token = GetSystemToken();
        if (token is null)
        {
            await action();
            return;
        }
        await WindowsIdentity.RunImpersonatedAsync(token, action);
    }

    public static void RunImpersonatedSystem(Action action)
    {
        using SafeAccessTokenHandle? token = GetSystemToken();
        if (token is null)
        {
            action();
            return;
        }
        WindowsIdentity.RunImpersonated(token, action);
    }

    /// <summary>An impersonation token duplicated from winlogon.exe, or null (logged) when none can be had.</summary>
    private static SafeAccessTokenHandle? GetSystemToken()
    {
        try
        {
            Process.EnterDebugMode();
            foreach (Process winlogon in Process.GetProcessesByName("winlogon"))
            {
                using (winlogon)
                {
                    IntPtr process = OpenProcess(ProcessQueryLimitedInformation, false, winlogon.Id);
                    if (process == IntPtr.Zero) continue;
                    try
                    {
                        if (!OpenProcessToken(process, TokenDuplicate | TokenQuery, out IntPtr processToken)) continue;
                        try
                        {
                            if (DuplicateTokenEx(processToken, TokenAllAccess, IntPtr.Zero, SecurityImpersonation, TokenImpersonation, out SafeAccessTokenHandle token))
                                return token;
                            token.Dispose();
                        }
                        finally { CloseHandle(processToken); }
                    }
                    finally { CloseHandle(process); }
                }
            }
            NewLogs.AddWarning(LogEntry.ActionType.None, "No SYSTEM token (win32 error " + Marshal.GetLastWin32Error() + "); running as the current user.");
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(LogEntry.ActionType.None, "No SYSTEM token (" + ex.Message + "); running as the current user.");
        }
        return null;
    }
}
