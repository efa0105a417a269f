/*
 * Removes third-party driver packages through newdev and SetupAPI, and finds where an INF sits in
 * the driver store. RemoveDevice is the main path. When force is set, it checks newdev.dll for a
 * DiUninstallDriverW export and uses that call if the export exists. Otherwise it falls back to
 * SetupUninstallOEMInf. Every outcome is written to the application log and returned as a bool.
 * GetDriverStoreLocation works on its own, writes failures to the console and returns null.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using AlmeVan.Data;
using AlmeVan.Data.Models;
using static AlmeVan.Data.Win32.Win32Native;

namespace AlmeVan.Data.Win32
{
    public class SetupAPI
    {
        /// <summary>
        /// The Unicode char set binds this to the DiUninstallDriverW export. MethodExists checks
        /// for that export before any call, because a missing export throws
        /// EntryPointNotFoundException on first use.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DiUninstallDriver(IntPtr hwndParent, [MarshalAs(UnmanagedType.LPWStr)] string infPath, DiUninstallDriverFlags flags, out bool needReboot);


        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [Flags]
        private enum DiUninstallDriverFlags { DIURFLAG_DEFAULT = 0, DIURFLAG_NO_REMOVE_INF = 1 }



        /// <summary>
        /// Takes only the file name of an INF already in the store, so RemoveDevice passes just the
        /// file-name part of OemWindowModel.FileName.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupUninstallOEMInf([In, MarshalAs(UnmanagedType.LPWStr)] string infFileName, [In] SetupUOInfFlags flags, [In] nint reserved);

        [Flags]
        public enum SetupUOInfFlags { NONE = 0, SUOI_FORCEDELETE = 1 }

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupGetInfDriverStoreLocation(string fileName, IntPtr alternatePlatformInfo, IntPtr localeName, StringBuilder returnBuffer, int returnBufferSize, out int requiredSize);

        /// <summary>
        /// Returns the driver store path for an existing INF file. Returns null when the path is
        /// blank, the file does not exist or the SetupAPI call fails.
        /// </summary>
        public static string? GetDriverStoreLocation(string infPath)
        {
            if (string.IsNullOrWhiteSpace(infPath) || !File.Exists(infPath))
            {
                Console.WriteLine("Invalid or missing INF file: " + infPath);
                return null;
            }

            // The buffer capacity of 260 is passed as the buffer size. The required size the call
            // reports back is discarded.
            StringBuilder sb = new(260);
            if (SetupGetInfDriverStoreLocation(infPath, IntPtr.Zero, IntPtr.Zero, sb, sb.Capacity, out _))
            {
                return sb.ToString();
            }
            else
            {
                // Read straight after the call, because SetLastError = true keeps the error only
                // until the next marshalled call that sets it.
                int lastError = Marshal.GetLastWin32Error();
                Console.WriteLine($"SetupGetInfDriverStoreLocation failed. Error code: {lastError}");
                return null;
            }
        }

        /// <summary>
        /// Returns true only when one of the two uninstall calls succeeds. Every return path logs
        /// exactly one message or warning.
        /// </summary>
        public static bool RemoveDevice(OemWindowModel oem, bool force = false)
        {
            // Only the fallback path uses this bare file name. DiUninstallDriver receives the full
            // FileName.
            string infFile = Path.GetFileName(oem.FileName);

            // Without force, this branch is skipped and removal goes straight to
            // SetupUninstallOEMInf with no flags.
            if (force && MethodExists("newdev.dll", "DiUninstallDriverW"))
            {
                if (DiUninstallDriver(IntPtr.Zero, oem.FileName, force ? DiUninstallDriverFlags.DIURFLAG_DEFAULT : DiUninstallDriverFlags.DIURFLAG_NO_REMOVE_INF, out bool reboot))
                {
                    NewLogs.AddMessage(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Success! Driver uninstalled using DiUninstallDriver. {oem.FileName}");
                    return true;
                }
                else
                {
                    // Any error other than the single code checked below gets the generic failure
                    // warning.
                    uint errorWin32 = GetLastWin32ErrorU();

                    if (errorWin32 == 0xE000023D)
                    {
                        NewLogs.AddWarning(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Cancelled! INF is used by device (DiUninstallDriver). {oem.FileName}");
                        return false;
                    }

                    NewLogs.AddWarning(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Failed to uninstall driver using DiUninstallDriver. {oem.FileName}");
                    return false;
                }
            }

            // Reached with force set only when the export lookup failed, so the log records the
            // fallback.
            if (force)
            {
                NewLogs.AddMessage(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> DiUninstallDriver method not found. Falling back to SetupUninstallOEMInf.");
            }

            // Passes SUOI_FORCEDELETE when force is set and NONE otherwise. The error codes tested
            // below are each reported with their own cancel warning.
            if (!SetupUninstallOEMInf(infFile, force ? SetupUOInfFlags.SUOI_FORCEDELETE : SetupUOInfFlags.NONE, IntPtr.Zero))
            {
                uint errorWin32 = GetLastWin32ErrorU();

                if (errorWin32 == 0xE000023D)
                {
                    NewLogs.AddWarning(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Cancelled! INF is used by device (SetupUninstallOEMInf). {oem.FileName}");
                    return false;
                }
                else if (errorWin32 == 0xE000023C)
                {
                    NewLogs.AddWarning(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Cancelled! The specified file is not an installed OEM INF! {oem.FileName}");
                    return false;
                }

                NewLogs.AddWarning(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Failed to uninstall using SetupUninstallOEMInf. {oem.FileName}");
                return false;
            }

            NewLogs.AddMessage(LogEntry.ActionType.Tools, $"{Environment.NewLine}>> Success! Uninstalled using SetupUninstallOEMInf. {oem.FileName}");
            return true;
        }

        /// <summary>
        /// Loads the library, looks up the export by its exact name and frees the handle in
        /// finally, so the module reference is always released. If the library cannot be loaded,
        /// the method counts as absent.
        /// </summary>
        private static bool MethodExists(string libraryName, string methodName)
        {
            IntPtr libHandle = LoadLibrary(libraryName);
            if (libHandle == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                IntPtr procAddress = GetProcAddress(libHandle, methodName);
                return procAddress != IntPtr.Zero;
            }
            finally
            {
                FreeLibrary(libHandle);
            }
        }
    }
}
