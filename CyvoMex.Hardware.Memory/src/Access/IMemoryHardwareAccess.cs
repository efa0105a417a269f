/*
 * Groups the SMBus transport with memory controller access, which, unlike the transport, is
 * optional and returned through a try method.
 */
using System;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents memory hardware access surface.
/// </summary>
public interface IMemoryHardwareAccess
{
    /// <summary>
    /// Gets SMBus transport.
    /// </summary>
    IMemorySMBusTransport SMBus
    {
        // Read-only, so callers cannot swap the transport through this interface.
        get;
    }

    /// <summary>
    /// Attempts to get memory controller access.
    /// </summary>
    bool TryGetMemoryControllerAccess(out IMemoryControllerAccess access);
}
