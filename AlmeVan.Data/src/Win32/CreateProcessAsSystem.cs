/*
 * Starts a program as SYSTEM on the user's desktop (the Tools tab's CMD and regedit buttons). The
 * token of winlogon.exe, a SYSTEM process, is duplicated as a primary token and handed to
 * CreateProcessWithTokenW, which an elevated administrator may call (SeImpersonatePrivilege).
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.Win32;

public static class CreateProcessAsSystem
{
    private const uint ProcessQueryLimitedInformation = 0x1000;
    private const uint TokenDuplicate = 0x0002;
    private const uint TokenQuery = 0x0008;
    private const uint TokenAllAccess = 0xF01FF;
    private const int SecurityImpersonation = 2;
    private const int TokenPrimary = 1;
    private const uint CreateNewConsole = 0x00000010;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct STARTUPINFO
    {
        public int cb;
        public string? lpReserved;
        public string? lpDesktop;
        public string? lpTitle;
        public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
        public short wShowWindow, cbReserved2;
        public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_INFORMATION
    {
        public IntPtr hProcess, hThread;
        public int dwProcessId, dwThreadId;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
        int impersonationLevel, int tokenType, out IntPtr newToken);

    [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateProcessWithTokenW(IntPtr token, uint logonFlags, string? applicationName, string? commandLine,
        uint creationFlags, IntPtr environment, string? currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

    /// <summary>Starts the program as SYSTEM; a failure is logged and shown, not thrown.</summary>
    public static void RunAsSystemUser(string path)
    {
        try
        {
            Process.EnterDebugMode();
            using Process winlogon = Process.GetProcessesByName("winlogon").FirstOrDefault()
                ?? throw new InvalidOperationException("winlogon.exe is not running");
            IntPtr process = OpenProcess(ProcessQueryLimitedInformation, false, winlogon.Id);
            if (process == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
            IntPtr processToken = IntPtr.Zero, primary = IntPtr.Zero;
            try
            {
                if (!OpenProcessToken(process, TokenDuplicate | TokenQuery, out processToken)
                    || !DuplicateTokenEx(processToken, TokenAllAccess, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out primary))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                var startup = new STARTUPINFO { cb = Marshal.SizeOf<STARTUPINFO>(), lpDesktop = @"winsta0\default" };
                if (!CreateProcessWithTokenW(primary, 0, path, null, CreateNewConsole, IntPtr.Zero, Path.GetDirectoryName(path), ref startup, out PROCESS_INFORMATION info))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                CloseHandle(info.hThread);
                CloseHandle(info.hProcess);
                NewLogs.AddMessage(LogEntry.ActionType.Tools, path + " started as SYSTEM.");
            }
            finally
            {
                if (primary != IntPtr.Zero) CloseHandle(primary);
                if (processToken != IntPtr.Zero) CloseHandle(processToken);
                CloseHandle(process);
            }
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(LogEntry.ActionType.Tools, "Could not start " + path + " as SYSTEM: " + ex.Message);
            System.Windows.MessageBox.Show("Could not start " + path + " as SYSTEM: " + ex.Message);
        }
    }
}
