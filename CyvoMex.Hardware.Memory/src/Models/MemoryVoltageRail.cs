using System;

namespace CyvoMex.Hardware.Memory.Models;
/// <summary>
/// Represents PMIC output rail.
/// </summary>
public enum MemoryVoltageRail
{
    /// <summary>
    /// Unknown rail.
    /// </summary>
    Unknown,

    /// <summary>
    /// VDD core rail.
    /// </summary>
    VDD,

    /// <summary>
    /// VDDQ I/O rail.
    /// </summary>
    VDDQ,

    /// <summary>
    /// VPP rail.
    /// </summary>
    VPP,

    /// <summary>
    /// Vddp rail.
    /// </summary>
    VDDP,

    /// <summary>
    /// Host rail.
    /// </summary>
    Host,

    /// <summary>
    /// Memory controller rail.
    /// </summary>
    MemoryController,

    /// <summary>
    /// VDD1 rail.
    /// </summary>
    VDD1,

    /// <summary>
    /// VDD2H rail.
    /// </summary>
    VDD2H,

    /// <summary>
    /// VDD2L rail.
    /// </summary>
    VDD2L,

    /// <summary>
    /// VDD2 rail.
    /// </summary>
    VDD2,
}
