/*
 * Shared base for memory hardware that reads one whole snapshot per refresh. Derived classes
 * supply ReadSnapshot, HasAnyData and AddSensors, while Refresh runs them in that order and passes
 * the result to SensorLifecycleCollection. AddSensor caches sensors by suffix, so a sensor keeps
 * its object and ID across refreshes. Identity properties are empty and Information is always
 * empty.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Hardware.Memory.Hardware;

public abstract class MemoryHardwareBase<TSnapshot> : IHardware, IHardwareRefreshStatus
    where TSnapshot : class
{
    /// <summary>
    /// Reusable buffer, cleared before each AddSensors call.
    /// </summary>
    private readonly List<ISensor> _sensorCandidates = [];
    /// <summary>
    /// Suffix-to-sensor cache, matched case-insensitively, so "Clock/Memory" and "clock/memory"
    /// share one sensor.
    /// </summary>
    private readonly Dictionary<string, MemorySensor> _sensorCache = new(StringComparer.OrdinalIgnoreCase);
    private readonly SensorLifecycleCollection _sensors;

    protected MemoryHardwareBase(SensorLifecycleOptions? sensorLifecycleOptions)
    {
        _sensors = new SensorLifecycleCollection(sensorLifecycleOptions);
    }

    public abstract string ID { get; }

    public abstract string Name { get; }

    public HardwareType HardwareType => HardwareType.Memory;

    public string Manufacturer => string.Empty;

    public string Model => string.Empty;

    public string SerialNumber => string.Empty;

    public IReadOnlyList<IHardwareInformation> Information => Array.Empty<IHardwareInformation>();

    public IReadOnlyList<ISensor> Sensors => _sensors.Sensors;

    public IReadOnlyList<IControl> Controls => Array.Empty<IControl>();

    public IReadOnlyList<IHardware> SubHardware => Array.Empty<IHardware>();

    /// <summary>
    /// False until the first successful Refresh.
    /// </summary>
    public bool LastRefreshSucceeded { get; private set; }

    public DateTime? LastRefreshUtc { get; private set; }

    protected TSnapshot? CurrentSnapshot { get; private set; }

    public void Refresh()
    {
        try
        {
            CurrentSnapshot = ReadSnapshot();
            // Success needs both a snapshot and at least one value in it.
            LastRefreshSucceeded = CurrentSnapshot is not null && HasAnyData(CurrentSnapshot);
            // Set only when ReadSnapshot returns. If it throws, the timestamp keeps its previous
            // value.
            LastRefreshUtc = DateTime.UtcNow;

            // A null snapshot replaces the previous one and marks every sensor missing, without
            // touching the cache.
            if (CurrentSnapshot is null)
            {
                _sensors.MarkAllMissing();
                return;
            }

            _sensorCandidates.Clear();
            AddSensors(CurrentSnapshot, _sensorCandidates);
            _sensors.Synchronize(_sensorCandidates);
        }
        catch
        {
            // An exception raised after ReadSnapshot still leaves the new snapshot in
            // CurrentSnapshot, while all sensors are marked missing.
            LastRefreshSucceeded = false;
            _sensors.MarkAllMissing();
        }
    }

    protected abstract void AddSensors(TSnapshot snapshot, ICollection<ISensor> sensors);

    protected void AddSensor(
        ICollection<ISensor> sensors,
        string suffix,
        LocalizedSensorName name,
        SensorType sensorType,
        double? value,
        string unit)
    {
        if (!_sensorCache.TryGetValue(suffix, out var sensor))
        {
            // ID is read only when the sensor is first created, so a later change to ID does not
            // rename cached sensors.
            sensor = new MemorySensor(HardwareIDUtilities.CombineSegments(ID, suffix), name, sensorType, value, unit);
            _sensorCache.Add(suffix, sensor);
        }
        else
        {
            sensor.Update(name, sensorType, value, unit);
        }

        sensors.Add(sensor);
    }

    protected abstract bool HasAnyData(TSnapshot snapshot);

    protected abstract TSnapshot? ReadSnapshot();
}
