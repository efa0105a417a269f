/*
 * Header for a batch of MSR reads: Size and Version describe the layout, Target picks the logical
 * processor, and Count gives how many reads the batch holds.
 */
using System.Runtime.InteropServices;

namespace CyvoMex.Driver.Interop.Structures
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct CPUMsrReadBatchHeader
    {
        public uint Size;
        public uint Version;
        public CPULogicalProcessorTarget Target;
        public uint Count;
    }
}
