/*
 * A mutable set of readings that change at runtime: temperature, thermal sensor flags and
 * registers, limits, status, source, PMIC telemetry and a UTC timestamp. MemoryVolatileDataMerger
 * combines two of these, and MemoryModuleSnapshot creates an empty one when none is given.
 */
using System;
using System.Collections.Generic;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryVolatileData
{
    public double? TemperatureCelsius { get; set; }
    public double? TemperatureResolutionCelsius { get; set; }
    public ushort? RawTemperature { get; set; }
    public bool? HasThermalSensor { get; set; }
    public bool? ThermalSensorEnabled { get; set; }
    public ushort? ThermalSensorCapabilitiesRegister { get; set; }
    public ushort? ThermalSensorConfigurationRegister { get; set; }
    public double? ThermalSensorLowLimitCelsius { get; set; }
    public double? ThermalSensorHighLimitCelsius { get; set; }
    public double? ThermalSensorCriticalLimitCelsius { get; set; }
    public double? ThermalSensorCriticalLowLimitCelsius { get; set; }
    public double? ThermalSensorCriticalHighLimitCelsius { get; set; }
    public ushort? ThermalSensorManufacturerID { get; set; }
    public ushort? ThermalSensorDeviceID { get; set; }
    /// <summary>
    /// Defaults to empty; the merger treats an empty status, or a blank source, as no new value.
    /// </summary>
    public string ThermalSensorStatus { get; set; } = string.Empty;
    public string TemperatureSource { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so readers can enumerate the list without a null check.
    /// </summary>
    public IReadOnlyList<MemoryPMICTelemetryData> PMICTelemetry { get; set; } =
        Array.Empty<MemoryPMICTelemetryData>();
    public DateTime? TimestampUtc { get; set; }
}
