using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using System.Collections.Generic;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents system management bus producer.
/// </summary>
public interface IMemorySMBusAccess
{
    /// <summary>
    /// Gets system memory technology family inferred from currently exposed
    /// memory SMBus device adresses.
    /// </summary>
    MemoryType GetSystemMemoryType();

    /// <summary>
    /// Gets known system memory controllers.
    /// </summary>
    bool TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads transfer.
    /// </summary>
    bool TryReadSMBus(uint controllerIndex, ushort address, ushort command, ushort length, MemorySMBusAccessKind accessKind, MemorySMBusTransferFlags flags, out byte[] data, out MemoryAccessError error);
}
