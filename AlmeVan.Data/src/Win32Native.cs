/*
 * Native calls of the tools: the memory-list control of NtSetSystemInformation, which purges the
 * standby list. The caller enables SeProfileSingleProcessPrivilege first (Win32.ACL.Priviliges).
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace AlmeVan.Data;

public static class Win32Native
{
    public class Win32_NtSetSystemInformation
    {
        private const int SystemMemoryListInformation = 80;
        private const int MemoryPurgeStandbyList = 4;

        [DllImport("ntdll.dll")]
        private static extern int NtSetSystemInformation(int infoClass, ref int info, int length);

        [DllImport("ntdll.dll")]
        private static extern int RtlNtStatusToDosError(int status);

        /// <summary>Purges the standby list; throws with the Windows error when the system refuses.</summary>
        public void ClearStandbyCache()
        {
            int command = MemoryPurgeStandbyList;
            int status = NtSetSystemInformation(SystemMemoryListInformation, ref command, sizeof(int));
            if (status != 0)
                throw new Win32Exception(RtlNtStatusToDosError(status));
        }
    }
}
