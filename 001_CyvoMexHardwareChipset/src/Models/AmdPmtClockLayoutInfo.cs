/*
 * Immutable record of a table version, its length and three clock field offsets. Only this
 * assembly can create it, and the values are stored without validation.
 */
namespace CyvoMex.Hardware.Chipset.Models;

public sealed class AmdPmtClockLayoutInfo
{
    internal AmdPmtClockLayoutInfo(uint version, int tableLength, int infinityFabricClockOffset, int memoryControllerClockOffset, int memoryClockOffset)
    {
        Version = version;
        TableLength = tableLength;
        InfinityFabricClockOffset = infinityFabricClockOffset;
        MemoryControllerClockOffset = memoryControllerClockOffset;
        MemoryClockOffset = memoryClockOffset;
    }

    public uint Version { get; }
    public int TableLength { get; }
    public int InfinityFabricClockOffset { get; }
    public int MemoryControllerClockOffset { get; }
    public int MemoryClockOffset { get; }
}
