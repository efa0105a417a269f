using System;

namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents thermal sensor status.
/// </summary>
public enum ThermalSensorStatus
{
    /// <summary>
    /// Good.
    /// </summary>
    Good,
    /// <summary>
    /// Above high limit.
    /// </summary>
    AboveHighLimit,
    /// <summary>
    /// Below low limit.
    /// </summary>
    BelowLowLimit,
    /// <summary>
    /// Above high critical limit.
    /// </summary>
    AboveCriticalHighLimit,
    /// <summary>
    /// Below low critical limit.
    /// </summary>
    BelowCriticalLowLimit,

}
