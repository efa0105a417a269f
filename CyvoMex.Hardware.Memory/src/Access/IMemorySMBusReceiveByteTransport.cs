using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents a System Management Bus receive-byte transaction.
/// </summary>
public interface IMemorySMBusReceiveByteTransport
{
    /// <summary>
    /// Receives one byte from an address without sending a command byte.
    /// </summary>
    bool TryReceiveByte(uint controllerIndex, ushort address, out byte value, out MemoryAccessError error);
}
