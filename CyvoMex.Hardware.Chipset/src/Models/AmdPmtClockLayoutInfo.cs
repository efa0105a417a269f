/*
 * Immutable record of a table version, its length and three clock field offsets. Only this
 * assembly can create it, and the values are stored without validation.
 */
namespace CyvoMex.Hardware.Chipset.Models;

public sealed class AmdPmtClockLayoutInfo
{
    /// <summary>
    /// Tables that hold only the memory clock; the other offsets are -1, which readers treat as absent.
    /// </summary>
    internal AmdPmtClockLayoutInfo(uint version, int tableLength, int memoryClockOffset)
        : this(version, tableLength, -1, -1, memoryClockOffset)
    {
    }

    /// <summary>
    /// Tables that hold the Infinity Fabric and memory clocks but no memory controller clock.
    /// </summary>
    internal AmdPmtClockLayoutInfo(uint version, int tableLength, int infinityFabricClockOffset, int memoryClockOffset)
        : this(version, tableLength, infinityFabricClockOffset, -1, memoryClockOffset)
    {
    }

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
