/*
 * Process power-throttling control through SetProcessInformation. Windows 11 lets a process that
 * is minimized or hidden ignore the timer resolution it asked for; clearing the
 * IGNORE_TIMER_RESOLUTION state makes Windows honour that process's timer requests again.
 */
using System.Runtime.InteropServices;

namespace AlmeVan.Data.Win32
{
    public static class ProcessInformationWrapper
    {
        private const uint PROCESS_SET_INFORMATION = 0x0200;
        private const int ProcessPowerThrottling = 4;
        private const uint PROCESS_POWER_THROTTLING_CURRENT_VERSION = 1;
        private const uint PROCESS_POWER_THROTTLING_IGNORE_TIMER_RESOLUTION = 0x4;

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_POWER_THROTTLING_STATE
        {
            public uint Version;
            public uint ControlMask;
            public uint StateMask;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetProcessInformation(IntPtr hProcess, int processInformationClass, ref PROCESS_POWER_THROTTLING_STATE processInformation, uint processInformationSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>Takes control of the process's IGNORE_TIMER_RESOLUTION state and turns it off; false when the process can't be opened or changed.</summary>
        public static bool Disable_Ignore_Timer_Resolution(int processId)
        {
            IntPtr process = OpenProcess(PROCESS_SET_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
                return false;
            try
            {
                var state = new PROCESS_POWER_THROTTLING_STATE
                {
                    Version = PROCESS_POWER_THROTTLING_CURRENT_VERSION,
                    ControlMask = PROCESS_POWER_THROTTLING_IGNORE_TIMER_RESOLUTION,
                    StateMask = 0
                };
                return SetProcessInformation(process, ProcessPowerThrottling, ref state, (uint)Marshal.SizeOf<PROCESS_POWER_THROTTLING_STATE>());
            }
            finally
            {
                CloseHandle(process);
            }
        }
    }
}
