using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents analytical SPD hub identity access.
/// </summary>
interface IMemorySPDHubIdentityAccess
{
    /// <summary>
    /// Determines whether the current hub exposes DDR5 thermal device type.
    /// </summary>
    bool TryReadDDR5HubDeviceType(uint controllerIndex, ushort address, out bool isDDR5Hub, out MemoryAccessError error);
}
