/*
 * Marshalled IPMI request-and-response packet: five header words, the four command address bytes,
 * then fixed request and response arrays, 312 bytes in all.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct IPMIMonitoringPacket
    {
        public uint Size;
        public uint Version;
        public uint Index;
        public uint RequestLength;
        public uint ResponseLength;
        public byte NetFn;
        public byte Lun;
        public byte Command;
        public byte CompletionCode;

        /// <summary>
        /// Assign arrays of exactly 32 and 256 bytes before marshalling; RequestLength and
        /// ResponseLength record how many bytes are meaningful.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IPMIConstants.MaximumRequestLength)]
        public byte[] Request;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IPMIConstants.MaximumResponseLength)]
        public byte[] Response;
    }
}
