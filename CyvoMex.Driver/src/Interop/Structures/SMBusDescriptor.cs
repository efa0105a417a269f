/*
 * Identifies one SMBus controller by type, PCI vendor and device IDs, base-register offset and a
 * fixed name buffer.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMBusDescriptor
    {
        public SMBusType Type;
        public ushort VendorID;
        public ushort DeviceID;
        public byte PCIBaseOffset;

        /// <summary>
        /// The 32-byte name fills offsets 7 to 38 after PCIBaseOffset, and 2-byte alignment rounds
        /// the struct to 40 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Name;
    }
}
