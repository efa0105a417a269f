using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents controller-level SPD block access with explicit transfer policy.
/// </summary>
public interface IMemorySPDBlockAccess
{
    /// <summary>
    /// Reads an SPD block using the selected SMBus transfer flags, length
    /// limit, address width, and inter-transfer delay.
    /// </summary>
    bool TryReadSPDBlock(
        uint controllerIndex,
        ushort address,
        ushort offset,
        ushort length,
        MemorySMBusTransferFlags flags,
        ushort maximumTransferLength,
        int interTransferDelayMilliseconds,
        out byte[] data,
        out MemoryAccessError error);
}
