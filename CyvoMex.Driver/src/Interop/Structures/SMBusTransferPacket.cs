/*
 * One SMBus transfer on the controller with driver index Index: the 7-bit device address, the
 * command byte, the number of data bytes, how the transfer is made and the data itself. After a
 * read, Length holds the number of bytes the device returned.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SMBusTransferPacket
    {
        public uint Index;
        public ushort Address;
        public ushort Command;
        public ushort Length;
        public SMBusTransferAccessKind AccessKind;
        public SMBusTransferFlags Flags;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = InteropConstants.SMBUS_TRANSFER_MAX_LENGTH)]
        public byte[] Data;

        public SMBusTransferPacket()
        {
            Data = new byte[InteropConstants.SMBUS_TRANSFER_MAX_LENGTH];
        }
    }
}
