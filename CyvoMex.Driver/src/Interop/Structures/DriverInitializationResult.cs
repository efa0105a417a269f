/*
 * Driver start-up report of six 4-byte fields, 24 bytes in all: State and Stage show progress,
 * Status holds a signed code.
 */
using CyvoMex.Driver.Interop.Enums;

namespace CyvoMex.Driver.Interop.Structures
{
    public struct DriverInitializationResult
    {
        public uint Size;
        public uint Version;
        public DriverInitializationState State;
        public DriverInitializationStage Stage;
        public int Status;
        public uint Attempt;
    }
}
