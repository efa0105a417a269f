/*
 * Win32 helpers shared by the driver and package tools.
 */
using System.Runtime.InteropServices;

namespace AlmeVan.Data.Win32
{
    public static class Win32Native
    {
        /// <summary>The calling thread's last Win32 error as the unsigned code Windows documents (e.g. 0xE0000235).</summary>
        public static uint GetLastWin32ErrorU() => unchecked((uint)Marshal.GetLastWin32Error());
    }
}
