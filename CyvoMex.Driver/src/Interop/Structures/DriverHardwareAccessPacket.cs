/*
 * Generic hardware access request: an address space, a read or write, the address and offset
 * inside it, the access length in bytes and the value written or read. An SMI call carries its
 * command in Address, its argument in Offset and the SMI port.
 */
using System.Runtime.InteropServices;
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DriverHardwareAccessPacket
    {
        public DriverHardwareAccessSpace Space;
        public DriverHardwareAccessOperation Operation;
        public byte Length;
        public ulong Address;
        public uint Offset;
        public ushort SmiPort;
        public ulong Value;

        public static DriverHardwareAccessPacket Create(
            DriverHardwareAccessSpace space,
            DriverHardwareAccessOperation operation,
            ulong address,
            uint offset,
            byte length,
            ulong value = 0,
            ushort smiPort = 0) => new()
        {
            Space = space,
            Operation = operation,
            Address = address,
            Offset = offset,
            Length = length,
            Value = value,
            SmiPort = smiPort
        };
    }
}
