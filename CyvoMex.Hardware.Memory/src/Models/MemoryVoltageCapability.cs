using System;

namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Represents an SPD voltage capability bit.
/// </summary>
[Flags]
public enum MemoryVoltageCapability
{
    /// <summary>
    /// No supported voltage capabilities.
    /// </summary>
    None = 0,

    /// <summary>
    /// Nominal operation.
    /// </summary>
    Nominal = 1,

    /// <summary>
    /// Operation within the module's operable range.
    /// </summary>
    Operable = 2,

    /// <summary>
    /// Sustained nonvolatile operation.
    /// </summary>
    Endurant = 4,

    /// <summary>
    /// Module presence bit.
    /// </summary>
    Present = 8
}
