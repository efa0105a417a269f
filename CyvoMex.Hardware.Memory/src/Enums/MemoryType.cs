using System;

namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents memory type.
/// </summary>
public enum MemoryType : byte
{
    /// <summary>
    /// Other.
    /// </summary>
    Other,
    /// <summary>
    /// DDR3.
    /// </summary>
    DDR3,
    /// <summary>
    /// DDR4.
    /// </summary>
    DDR4,
    /// <summary>
    /// DDR5.
    /// </summary>
    DDR5,
}
