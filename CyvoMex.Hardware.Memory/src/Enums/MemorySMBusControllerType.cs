using System;

namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents memory controller type.
/// </summary>
public enum MemorySMBusControllerType
{
    /// <summary>
    /// Unknown.
    /// </summary>
    Unknown,

    /// <summary>
    /// Intel i801/H9.
    /// </summary>
    IntelI801,

    /// <summary>
    /// AMD Piix4.
    /// </summary>
    AmdPiix4,

    /// <summary>
    /// Intel skylake imc.
    /// </summary>
    IntelSkylakeIMC,

    /// <summary>
    /// Nuvoton NCT679x.
    /// </summary>
    NuvotonNct679x,
}
