/*
 * Combines earlier probe data with a newer refresh reading into a new object and leaves both
 * inputs unchanged. It starts from a copy of the probe data. The refresh side then overwrites the
 * sensor flags, source, resolution, limits, status, telemetry and timestamp only when it carries a
 * value, so these survive a refresh that leaves them out. The temperature and raw reading are
 * always replaced, even with null, so an old reading never stands in for a missing one. The
 * capability and configuration registers and the sensor manufacturer and device IDs are never
 * taken from the refresh side.
 */
using System;
using System.Linq;

namespace CyvoMex.Hardware.Memory.Models;

internal static class MemoryVolatileDataMerger
{
    public static MemoryVolatileData MergeProbeAndRefresh(
        MemoryVolatileData? probeData,
        MemoryVolatileData? refreshData)
    {
        // Copies first, so the result never shares an object with probeData; a null probe gives an
        // empty object.
        var merged = Clone(probeData);
        if (refreshData is null)
        {
            // With no refresh data, the copy of the probe data is the result.
            return merged;
        }

        if (refreshData.HasThermalSensor.HasValue)
        {
            merged.HasThermalSensor = refreshData.HasThermalSensor;
        }

        if (refreshData.ThermalSensorEnabled.HasValue)
        {
            merged.ThermalSensorEnabled = refreshData.ThermalSensorEnabled;
        }

        // The source must be non-blank, while the status below only needs to be non-empty, so a
        // whitespace-only status does replace the old one.
        if (!string.IsNullOrWhiteSpace(refreshData.TemperatureSource))
        {
            merged.TemperatureSource = refreshData.TemperatureSource;
        }

        if (refreshData.TemperatureResolutionCelsius.HasValue)
        {
            merged.TemperatureResolutionCelsius = refreshData.TemperatureResolutionCelsius;
        }

        // For example, a high limit of 85 from the probe stays 85 when the refresh limit is null,
        // and becomes 90 when the refresh says 90.
        merged.ThermalSensorLowLimitCelsius =
            refreshData.ThermalSensorLowLimitCelsius ?? merged.ThermalSensorLowLimitCelsius;
        merged.ThermalSensorHighLimitCelsius =
            refreshData.ThermalSensorHighLimitCelsius ?? merged.ThermalSensorHighLimitCelsius;
        merged.ThermalSensorCriticalLimitCelsius =
            refreshData.ThermalSensorCriticalLimitCelsius ?? merged.ThermalSensorCriticalLimitCelsius;
        merged.ThermalSensorCriticalLowLimitCelsius =
            refreshData.ThermalSensorCriticalLowLimitCelsius ?? merged.ThermalSensorCriticalLowLimitCelsius;
        merged.ThermalSensorCriticalHighLimitCelsius =
            refreshData.ThermalSensorCriticalHighLimitCelsius ?? merged.ThermalSensorCriticalHighLimitCelsius;

        if (!string.IsNullOrEmpty(refreshData.ThermalSensorStatus))
        {
            merged.ThermalSensorStatus = refreshData.ThermalSensorStatus;
        }

        // Unconditional: a probe temperature of 45.5 with a refresh temperature of null merges to
        // null.
        merged.RawTemperature = refreshData.RawTemperature;
        merged.TemperatureCelsius = refreshData.TemperatureCelsius;

        // A null or empty refresh list keeps the earlier telemetry; a non-empty one is copied into
        // a new array.
        if (refreshData.PMICTelemetry is { Count: > 0 })
        {
            merged.PMICTelemetry = refreshData.PMICTelemetry.ToArray();
        }

        // The earlier timestamp is kept when the refresh has none.
        if (refreshData.TimestampUtc.HasValue)
        {
            merged.TimestampUtc = refreshData.TimestampUtc;
        }

        return merged;
    }

    /// <summary>
    /// Copies field by field. The telemetry list becomes a new array, but its items are shared,
    /// which is harmless since MemoryPMICTelemetryData has only getters.
    /// </summary>
    private static MemoryVolatileData Clone(MemoryVolatileData? source)
    {
        if (source is null)
        {
            return new MemoryVolatileData();
        }

        return new MemoryVolatileData
        {
            TemperatureCelsius = source.TemperatureCelsius,
            TemperatureResolutionCelsius = source.TemperatureResolutionCelsius,
            RawTemperature = source.RawTemperature,
            HasThermalSensor = source.HasThermalSensor,
            ThermalSensorEnabled = source.ThermalSensorEnabled,
            ThermalSensorCapabilitiesRegister = source.ThermalSensorCapabilitiesRegister,
            ThermalSensorConfigurationRegister = source.ThermalSensorConfigurationRegister,
            ThermalSensorLowLimitCelsius = source.ThermalSensorLowLimitCelsius,
            ThermalSensorHighLimitCelsius = source.ThermalSensorHighLimitCelsius,
            ThermalSensorCriticalLimitCelsius = source.ThermalSensorCriticalLimitCelsius,
            ThermalSensorCriticalLowLimitCelsius = source.ThermalSensorCriticalLowLimitCelsius,
            ThermalSensorCriticalHighLimitCelsius = source.ThermalSensorCriticalHighLimitCelsius,
            ThermalSensorManufacturerID = source.ThermalSensorManufacturerID,
            ThermalSensorDeviceID = source.ThermalSensorDeviceID,
            ThermalSensorStatus = source.ThermalSensorStatus,
            TemperatureSource = source.TemperatureSource,
            PMICTelemetry = source.PMICTelemetry is not null
                ? source.PMICTelemetry.ToArray()
                : Array.Empty<MemoryPMICTelemetryData>(),
            TimestampUtc = source.TimestampUtc
        };
    }
}
