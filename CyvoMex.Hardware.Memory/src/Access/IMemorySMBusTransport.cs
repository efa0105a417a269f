using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using System;
using System.Collections.Generic;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents system management bus transport.
/// </summary>
public interface IMemorySMBusTransport
{
    /// <summary>
    /// Acquires exclusive access for one transaction sequence.
    /// </summary>
    IDisposable AcquireExclusiveAccess();

    /// <summary>
    /// Gets available SMBus controllers.
    /// </summary>
    bool TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out DriverIoctlFailure? failure);

    /// <summary>
    /// Executes read transaction.
    /// </summary>
    bool TryRead(uint controllerIndex, ushort address, ushort command, ushort length, MemorySMBusTransferFlags flags, out byte[] data, out MemoryAccessError error);

    /// <summary>
    /// Executes write transaction.
    /// </summary>
    bool TryWrite(uint controllerIndex, ushort address, ushort command, byte[] data, MemorySMBusTransferAccessKind accessKind, MemorySMBusTransferFlags flags, out MemoryAccessError error);
}
