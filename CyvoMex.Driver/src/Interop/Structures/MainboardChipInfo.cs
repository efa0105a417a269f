/*
 * Description of one detected mainboard chip as exchanged with the driver: identity, access
 * method, capability flags, the ports and registers used to reach it, and a handle.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MainboardChipInfo
    {
        public uint Size;
        public uint Version;
        /// <summary>
        /// Vendor and AccessKind are 16-bit enums sharing one 4-byte slot, which keeps RawChipID at
        /// offset 12; with the six ushort ports and four bytes, the struct is 44 bytes without
        /// padding.
        /// </summary>
        public MainboardChipVendor Vendor;
        public MainboardChipAccessKind AccessKind;
        public uint RawChipID;
        public uint RawRevision;
        public MainboardChipFlags Flags;
        public ushort ConfigIndexPort;
        public ushort ConfigDataPort;
        public ushort RuntimeIndexPort;
        public ushort RuntimeDataPort;
        public ushort RuntimeBankPort;
        public ushort BaseAddress;
        public byte LogicalDeviceNumber;
        public byte CurrentLogicalDeviceNumber;
        public byte BankSelectRegister;
        public byte RuntimeAddressRegister;
        public uint ChipHandle;
    }
}
