namespace CyvoMex.Hardware.Memory.Reading;

/// <summary>
/// Represents DDR5 thermal telemetry access policy.
/// </summary>
public enum MemoryPMICTelemetryAccessMode
{
    /// <summary>
    /// Does not attempt PMIC registers.
    /// </summary>
    Disabled,

    /// <summary>
    /// Reads only the documented blocking configuration registers 17 and 19.
    /// </summary>
    ReadOnlyConfiguredRegisters,

    /// <summary>
    /// Reads configuration and race-sensitive telemetry registers.
    /// </summary>
    ActiveTelemetry
}
