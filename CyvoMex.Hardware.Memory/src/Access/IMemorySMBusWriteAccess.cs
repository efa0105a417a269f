using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents explicit SMBus write capability.
/// </summary>
public interface IMemorySMBusWriteAccess : IMemorySMBusAccess
{
    /// <summary>
    /// Writes transfer.
    /// </summary>
    bool TryWriteSMBus(uint controllerIndex, ushort address, ushort command, byte[] data, MemorySMBusAccessKind accessKind, MemorySMBusTransferFlags flags, out MemoryAccessError error);
}
