using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Represents memory volatile data reader.
/// </summary>
interface IMemoryVolatileDataReader
{
    /// <summary>
    /// Reads volatile data.
    /// </summary>
    MemoryVolatileData ReadVolatileData(MemoryModuleSnapshot snapshot);
}
