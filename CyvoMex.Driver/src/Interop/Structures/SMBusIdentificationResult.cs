/*
 * Result of locating an SMBus controller: its descriptor, PCI address and command word, enable and
 * write-protect flags, base addresses and an index.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMBusIdentificationResult
    {
        public SMBusDescriptor Descriptor;
        public uint PCIAddress;
        public ushort PCICommand;

        /// <summary>
        /// I1 marshals each bool as one byte instead of the four-byte Windows BOOL default, so the
        /// two flags sit at offsets 46 and 47.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool IsIOEnabled;

        [MarshalAs(UnmanagedType.I1)]
        public bool HasSPDWriteProtection;

        public ushort RawSMBusBaseAddress;
        public ushort SMBusBaseAddress;
        public uint DriverIndex;
    }
}
