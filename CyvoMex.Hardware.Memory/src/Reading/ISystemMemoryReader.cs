using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Represents combined system memory reader.
/// </summary>
interface ISystemMemoryReader
{
    /// <summary>
    /// Reads the operation.
    /// </summary>
    SystemMemorySnapshot Read();
}
