using System;

namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Represents the value encoded by a voltage capability byte.
/// </summary>
public enum MemoryVoltageDataKind
{
    /// <summary>
    /// A raw value divided by 1000 gives volts.
    /// </summary>
    Voltage,

    /// <summary>
    /// A fixed code selects a predefined source-current limit.
    /// </summary>
    RegulatorSourcing
}
