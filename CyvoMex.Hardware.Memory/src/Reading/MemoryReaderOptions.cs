/*
 * Settings for MemoryReader and the readers it creates: retry counts, delays, read limits and PMIC
 * modes, copied through Clone.
 */
namespace CyvoMex.Hardware.Memory.Reading;

public sealed class MemoryReaderOptions
{
    /// <summary>
    /// Waited after each SMBus read attempt and between retry attempts; 0 or less turns it off.
    /// </summary>
    public int IOReadDelayMilliseconds { get; set; }

    /// <summary>
    /// MemoryReader clamps this to 0 to 8 slots per controller.
    /// </summary>
    public int MaximumSlotCount { get; set; } = 8;

    public int MaximumSMBusReadLength { get; set; } = 32;

    public MemoryPMICVoltageRefreshMode PMICVoltageRefreshMode { get; set; }

    public int PMICADCSelectionDelayMilliseconds { get; set; } = 10;

    public int PMICProbeRetries { get; set; } = 1;

    public int PMICTelemetryRetries { get; set; } = 1;

    public MemoryPMICTelemetryAccessMode PMICTelemetryAccessMode { get; set; } = MemoryPMICTelemetryAccessMode.ActiveTelemetry;

    public int PMICTotalPowerSelectionDelayMilliseconds { get; set; } = 1;

    /// <summary>
    /// When false, a partial DDR5 snapshot keeps only the thermal probe data.
    /// </summary>
    public bool ReadVolatileData { get; set; } = true;

    public int SPDConfigurationRetries { get; set; } = 50;

    /// <summary>
    /// Attempts for reading the system type and for presence checks; values below 1 still give one
    /// attempt.
    /// </summary>
    public int SPDDataRetries { get; set; } = 2;

    public int SPDThermalSensorRetries { get; set; } = 12;

    /// <summary>
    /// Copies field by field, so a property added to this class must also be added here, or readers
    /// get its default value.
    /// </summary>
    public MemoryReaderOptions Clone()
    {
        return new MemoryReaderOptions
        {
            MaximumSlotCount = MaximumSlotCount,
            MaximumSMBusReadLength = MaximumSMBusReadLength,
            SPDDataRetries = SPDDataRetries,
            SPDThermalSensorRetries = SPDThermalSensorRetries,
            SPDConfigurationRetries = SPDConfigurationRetries,
            PMICProbeRetries = PMICProbeRetries,
            PMICTelemetryRetries = PMICTelemetryRetries,
            PMICADCSelectionDelayMilliseconds = PMICADCSelectionDelayMilliseconds,
            PMICTotalPowerSelectionDelayMilliseconds = PMICTotalPowerSelectionDelayMilliseconds,
            IOReadDelayMilliseconds = IOReadDelayMilliseconds,
            ReadVolatileData = ReadVolatileData,
            PMICTelemetryAccessMode = PMICTelemetryAccessMode,
            PMICVoltageRefreshMode = PMICVoltageRefreshMode
        };
    }
}
