/*
 * Represents one installed memory module. Its static identity comes from the snapshot it is
 * constructed with, and live readings come from an IMemoryVolatileDataReader on each Refresh.
 * Refresh writes new volatile data into that shared snapshot, then SynchronizeSensors gathers
 * candidates (temperature, thermal limits, PMIC telemetry) and hands them to
 * SensorLifecycleCollection. Sensor objects are cached in dictionaries, so their identity survives
 * refreshes and only their values and names change. The Information list is rebuilt lazily, only
 * when the UI culture or the module's thermal capability has changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Memory.Reading;
using CyvoMex.Hardware.Memory.Reporting;

namespace CyvoMex.Hardware.Memory.Hardware;

public sealed class MemoryHardware : IHardware, IHardwareRefreshStatus, IHardwareReportProvider
{
    private readonly SensorLifecycleCollection _sensors;
    private readonly string _id;
    private readonly MemorySensor _temperatureSensor;
    private readonly IMemoryVolatileDataReader _reader;
    /// <summary>
    /// Keyed by address, register and selector. A null selector is its own key, distinct from any
    /// numeric selector.
    /// </summary>
    private readonly Dictionary<(ushort, ushort, byte?), MemorySensor> _pmicSensors = new();
    /// <summary>
    /// Keyed by ID suffix, compared case-insensitively, so each limit sensor is created once and
    /// then updated in place.
    /// </summary>
    private readonly Dictionary<string, MemorySensor> _thermalConfigurationSensors =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Reusable buffer that every SynchronizeSensors call clears and refills before handing it to
    /// the lifecycle collection.
    /// </summary>
    private readonly List<ISensor> _sensorCandidates = [];
    /// <summary>
    /// Guards only the three Information cache fields below, not the sensor state.
    /// </summary>
    private readonly object _informationSyncRoot = new();

    private IReadOnlyList<IHardwareInformation> _information;
    private string _informationCultureName;
    private bool? _informationThermalCapability;

    internal MemoryHardware(
        MemoryModuleSnapshot snapshot,
        IMemoryVolatileDataReader reader,
        SensorLifecycleOptions? sensorLifecycleOptions = null)
    {
        Snapshot = snapshot ?? throw new ArgumentNullException(nameof(snapshot));
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _sensors = new SensorLifecycleCollection(sensorLifecycleOptions);
        _id = CreateHardwareID(Snapshot.Location);
        // Without a slot name, the sensor uses a localized template filled with the slot index;
        // otherwise the slot name is used as fixed default text.
        var temperatureName = Snapshot.Location.SlotName is null
            ? new LocalizedSensorName(SensorNameKey.DimmNumber, Snapshot.Location.SlotIndex)
            : LocalizedSensorName.FromDefaultText(Snapshot.Location.SlotName);
        // Created once with no value; SynchronizeSensors assigns its reading from the volatile
        // data.
        _temperatureSensor = new MemorySensor(
            HardwareIDUtilities.CombineSegments(_id, "Temperature"),
            temperatureName,
            SensorType.Temperature,
            null,
            "°C");
        // The cache is primed with the current culture and thermal capability, so the first
        // Information read rebuilds only if either has changed since construction.
        _information = MemoryHardwareInformationFactory.Create(Snapshot);
        _informationCultureName = HardwareLocalization.CurrentCulture.Name;
        _informationThermalCapability = Snapshot.GetThermalCapability();
        // Publishes whatever volatile data the snapshot already holds. The constructor never calls
        // the reader, so live values appear only after Refresh.
        SynchronizeSensors(true);
    }

    public MemoryModuleSnapshot Snapshot { get; }

    public string ID => _id;

    /// <summary>
    /// A blank or whitespace part number makes the name fall back to memory type plus slot. For
    /// example, a slot named DIMM_A1 gives "&lt;type&gt; DIMM_A1".
    /// </summary>
    public string Name => string.IsNullOrWhiteSpace(Snapshot.StaticData.ModulePartNumber)
        ? $"{Snapshot.MemoryType} {Snapshot.Location.SlotName ?? SensorNameTranslation.GetText(SensorNameKey.DimmNumber, Snapshot.Location.SlotIndex)}"
        : Snapshot.StaticData.ModulePartNumber;

    public HardwareType HardwareType => HardwareType.Memory;

    public string Manufacturer => Snapshot.StaticData.ModuleManufacturer;

    public string Model => Snapshot.StaticData.ModulePartNumber;

    public string SerialNumber => Snapshot.StaticData.ModuleSerialNumber;

    public IReadOnlyList<IHardwareInformation> Information
    {
        get
        {
            lock (_informationSyncRoot)
            {
                var currentCultureName = HardwareLocalization.CurrentCulture.Name;
                var thermalCapability = Snapshot.GetThermalCapability();
                // The cache is rebuilt if either key differs. The culture name is compared
                // ordinally and the nullable capability by value, so a change from null to known
                // also triggers a rebuild.
                if (!StringComparer.Ordinal.Equals(_informationCultureName, currentCultureName)
                    || _informationThermalCapability != thermalCapability)
                {
                    _information = MemoryHardwareInformationFactory.Create(Snapshot);
                    _informationCultureName = currentCultureName;
                    _informationThermalCapability = thermalCapability;
                }

                return _information;
            }
        }
    }

    /// <summary>
    /// Starts true, so a module that has never been refreshed does not report a failure.
    /// </summary>
    public bool LastRefreshSucceeded { get; private set; } = true;

    public DateTime? LastRefreshUtc { get; private set; }

    public IReadOnlyList<ISensor> Sensors => _sensors.Sensors;

    public IReadOnlyList<IControl> Controls => Array.Empty<IControl>();

    public IReadOnlyList<IHardware> SubHardware => Array.Empty<IHardware>();

    public string GetReport() => MemoryHardwareReportBuilder.Build(Snapshot);

    public void Refresh()
    {
        try
        {
            var data = _reader.ReadVolatileData(Snapshot);
            // The snapshot object is shared, so GetReport and Information see the new data without
            // being rebuilt.
            Snapshot.UpdateVolatileData(data);
            SynchronizeSensors();
            LastRefreshSucceeded = true;
        }
        catch
        {
            LastRefreshSucceeded = false;
            // With false, the temperature and PMIC sensors are left out of the candidates. Thermal
            // limit sensors built from the snapshot's current volatile data are still offered.
            SynchronizeSensors(false);
        }
        finally
        {
            // Stamped on both success and failure, so it records the last attempt, not the last
            // good read.
            LastRefreshUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Uses the slot name when present; otherwise it uses the slot index in invariant form. For
    /// example, index 3 gives segments "Memory" and "3".
    /// </summary>
    internal static string CreateHardwareID(MemoryModuleLocation location) => HardwareIDUtilities.CombineSegments(
        "Memory",
        location.SlotName ?? location.SlotIndex.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Flags every sensor as missing without clearing the sensor caches, so the same sensor objects
    /// come back if the module reappears.
    /// </summary>
    internal void MarkNotPresent()
    {
        LastRefreshSucceeded = false;
        LastRefreshUtc = DateTime.UtcNow;
        _sensors.MarkAllMissing();
    }

    /// <summary>
    /// The flag controls whether live readings (temperature and PMIC) are offered. Configuration
    /// sensors are offered whenever volatile data exists.
    /// </summary>
    private void SynchronizeSensors(bool includeLiveMeasurements = true)
    {
        var data = Snapshot.VolatileData;
        _sensorCandidates.Clear();
        if (data is not null)
        {
            if (includeLiveMeasurements)
            {
                // The reading may be null; the sensor is still offered with no value.
                _temperatureSensor.Value = data.TemperatureCelsius;
                _sensorCandidates.Add(_temperatureSensor);
            }
            AddThermalConfigurationSensors(data);
        }

        // Without live measurements or data, PMIC telemetry is skipped and only what has been
        // gathered so far is synchronized.
        if (!includeLiveMeasurements || data is null)
        {
            _sensors.Synchronize(_sensorCandidates);
            return;
        }

        // Null telemetry is treated as an empty sequence.
        foreach (var telemetry in data.PMICTelemetry ?? Array.Empty<MemoryPMICTelemetryData>())
        {
            var key = (telemetry.Address, telemetry.Register, telemetry.Selector);
            // A key seen for the first time gets a new sensor with a stable ID. Later refreshes
            // update its name, type, value and unit in place.
            if (!_pmicSensors.TryGetValue(key, out var sensor))
            {
                sensor = new MemorySensor(
                    CreatePMICTelemetrySensorID(telemetry),
                    telemetry.LocalizedName,
                    telemetry.SensorType,
                    telemetry.Value,
                    telemetry.Unit);
                _pmicSensors.Add(key, sensor);
            }
            else
            {
                sensor.Update(
                    telemetry.LocalizedName,
                    telemetry.SensorType,
                    telemetry.Value,
                    telemetry.Unit);
            }

            _sensorCandidates.Add(sensor);
        }

        _sensors.Synchronize(_sensorCandidates);
    }

    private void AddThermalConfigurationSensors(MemoryVolatileData data)
    {
        // Returns early only when the data reports no thermal sensor. Otherwise all six limit
        // sensors are offered, even if their values are null.
        if (data.HasThermalSensor == false)
        {
            return;
        }

        AddThermalConfigurationSensorCandidate(
            "Temperature/Resolution",
            SensorNameKey.TemperatureSensorResolution,
            SensorType.Temperature,
            data.TemperatureResolutionCelsius,
            "°C");
        AddThermalConfigurationSensorCandidate(
            "Temperature/LowLimit",
            SensorNameKey.ThermalSensorLowLimit,
            SensorType.Temperature,
            data.ThermalSensorLowLimitCelsius,
            "°C");
        AddThermalConfigurationSensorCandidate(
            "Temperature/HighLimit",
            SensorNameKey.ThermalSensorHighLimit,
            SensorType.Temperature,
            data.ThermalSensorHighLimitCelsius,
            "°C");
        AddThermalConfigurationSensorCandidate(
            "Temperature/CriticalLimit",
            SensorNameKey.ThermalSensorCriticalLimit,
            SensorType.Temperature,
            data.ThermalSensorCriticalLimitCelsius,
            "°C");
        AddThermalConfigurationSensorCandidate(
            "Temperature/CriticalLowLimit",
            SensorNameKey.ThermalSensorCriticalLowLimit,
            SensorType.Temperature,
            data.ThermalSensorCriticalLowLimitCelsius,
            "°C");
        AddThermalConfigurationSensorCandidate(
            "Temperature/CriticalHighLimit",
            SensorNameKey.ThermalSensorCriticalHighLimit,
            SensorType.Temperature,
            data.ThermalSensorCriticalHighLimitCelsius,
            "°C");
    }

    /// <summary>
    /// Creates the sensor under this hardware's ID plus the suffix on first use, then only updates
    /// it, so its ID never changes.
    /// </summary>
    private void AddThermalConfigurationSensorCandidate(
        string suffix,
        LocalizedSensorName name,
        SensorType sensorType,
        double? value,
        string unit)
    {
        if (!_thermalConfigurationSensors.TryGetValue(suffix, out var sensor))
        {
            sensor = new MemorySensor(
                HardwareIDUtilities.CombineSegments(_id, suffix),
                name,
                sensorType,
                value,
                unit);
            _thermalConfigurationSensors.Add(suffix, sensor);
        }
        else
        {
            sensor.Update(name, sensorType, value, unit);
        }

        _sensorCandidates.Add(sensor);
    }

    /// <summary>
    /// Address, register and selector are formatted in at least two uppercase hex digits, and a
    /// missing selector becomes "None". For example, address 0x48, register 0x1A and selector 5
    /// give segments ID, "PMIC", "48", "1A", "05".
    /// </summary>
    private string CreatePMICTelemetrySensorID(MemoryPMICTelemetryData telemetry)
    {
        var selector = telemetry.Selector.HasValue
            ? telemetry.Selector.Value.ToString("X2", CultureInfo.InvariantCulture)
            : "None";
        return HardwareIDUtilities.CombineSegments(
            ID,
            "PMIC",
            telemetry.Address.ToString("X2", CultureInfo.InvariantCulture),
            telemetry.Register.ToString("X2", CultureInfo.InvariantCulture),
            selector);
    }
}
