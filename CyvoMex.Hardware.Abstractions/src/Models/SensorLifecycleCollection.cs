/*
 * Keeps one LifecycleSensor object per sensor ID across driver refreshes and copies metadata and
 * values into it from the driver's sensors. Each Synchronize pass updates or creates entries for
 * the returned sensors. It then counts a miss for every known sensor that returned no valid value
 * or was absent. Finally it drops hidden entries and rebuilds the visible list in the order of the
 * latest refresh. A sensor with no valid value yet stays hidden and is dropped. Nothing here takes
 * a lock, so passes must not overlap.
 */
namespace CyvoMex.Hardware.Abstractions.Models;

using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// Maintains a stable logical sensor collection across repeated refreshes from a driver.
/// </summary>
public sealed class SensorLifecycleCollection
{
    private readonly int _missingValueRemovalThreshold;
    private readonly int _missingValueStaleThreshold;
    /// <summary>
    /// Keys ignore case, so IDs that differ only in case map to one logical sensor.
    /// </summary>
    private readonly Dictionary<string, SensorEntry> _entries = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Refilled on each pass. It skips duplicate keys within one refresh and later picks out known
    /// entries that were absent.
    /// </summary>
    private readonly HashSet<string> _seenSensorIDs = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Scratch lists reused between passes instead of being allocated each time.
    /// </summary>
    private readonly List<string> _hiddenSensorIDs = [];
    private readonly List<SensorEntry> _orderedEntries = [];
    private readonly List<ISensor> _sensors = [];
    private static readonly Comparison<SensorEntry> s_entryDisplayOrderComparison = CompareEntryDisplayOrder;
    /// <summary>
    /// Creation counter that breaks ties in display order.
    /// </summary>
    private long _nextSequence;

    public SensorLifecycleCollection()
        : this(null)
    {
    }

    public SensorLifecycleCollection(SensorLifecycleOptions? options)
    {
        options ??= new SensorLifecycleOptions();
        // Negative thresholds become zero, and zero turns off removal or staleness respectively.
        _missingValueRemovalThreshold = SensorLifecycleOptions.NormalizeMissingValueRemovalThreshold(options.MissingValueRemovalThreshold);
        _missingValueStaleThreshold = SensorLifecycleOptions.NormalizeMissingValueStaleThreshold(options.MissingValueStaleThreshold);
    }

    /// <summary>
    /// Gets the stable logical sensor objects. Reference identity is preserved for each sensor ID.
    /// </summary>
    public IReadOnlyList<ISensor> Sensors => _sensors;

    /// <summary>
    /// Removes all logical sensors and forgets their missing-value history.
    /// </summary>
    public void Clear()
    {
        _entries.Clear();
        _sensors.Clear();
        _seenSensorIDs.Clear();
        _hiddenSensorIDs.Clear();
        _orderedEntries.Clear();
    }

    /// <summary>
    /// Applies a refresh with no sensors, incrementing missing-value counts for all known sensors.
    /// </summary>
    public void MarkAllMissing()
    {
        // Every known entry counts one miss. Entries that never had a valid value are dropped in
        // the same pass.
        Synchronize(Array.Empty<ISensor>());
    }

    /// <summary>
    /// Applies one driver refresh. Returned sensors update existing logical instances or create new ones.
    /// Sensors missing from this refresh increment their missing-value count independently, so a single
    /// malformed or invalid read cannot remove a sensor until the configured miss threshold is reached.
    /// </summary>
    /// <param name="sensors">Sensors returned by the driver's latest refresh.</param>
    public void Synchronize(IEnumerable<ISensor> sensors)
    {
        Synchronize(sensors, null);
    }

    /// <summary>
    /// Applies one driver refresh using a driver-specific stable identity. The resulting collection keeps
    /// the ISensor.ID value of each retained logical sensor unchanged.
    /// </summary>
    /// <param name="sensors">Sensors returned by the driver's latest refresh.</param>
    /// <param name="getSensorID">Optional stable key selector. Null keys fall back to the sensor ID; empty and duplicate keys are ignored.</param>
    public void Synchronize(IEnumerable<ISensor> sensors, Func<ISensor, string>? getSensorID)
    {
        Synchronize(sensors, getSensorID, null);
    }

    /// <summary>
    /// Applies one driver refresh while deliberately ignoring selected missing sensors for this pass only.
    /// Skipped sensors do not gain missing-value credit, and visible skipped sensors retain their last value.
    /// </summary>
    public void Synchronize(
        IEnumerable<ISensor> sensors,
        Func<ISensor, string>? getSensorID,
        ISet<string>? skippedSensorIDs)
    {
        sensors ??= Array.Empty<ISensor>();
        _seenSensorIDs.Clear();
        int displayOrder = 0;
        foreach (ISensor sensorMetadata in sensors)
        {
            if (sensorMetadata is null)
            {
                continue;
            }

            // If the selector returns null, the sensor's own ID becomes the key.
            string? selectedID = getSensorID?.Invoke(sensorMetadata) ?? sensorMetadata.ID;
            string sensorID = selectedID ?? sensorMetadata.ID;
            // A blank key, or a key already accepted this pass, skips the sensor, so the first
            // occurrence of a key wins.
            if (string.IsNullOrWhiteSpace(sensorID) || !_seenSensorIDs.Add(sensorID))
            {
                continue;
            }

            if (!_entries.TryGetValue(sensorID, out SensorEntry? entry))
            {
                // A new entry starts hidden, with display order int.MaxValue, and becomes visible
                // only when a valid value arrives.
                entry = new SensorEntry(sensorID, _nextSequence++, _missingValueStaleThreshold);
                _entries.Add(sensorID, entry);
            }

            entry.UpdateMetadata(sensorMetadata);
            // Order follows position among the accepted sensors. Example: a refresh returning A,
            // B, C gives 0, 1, 2.
            entry.DisplayOrder = displayOrder++;

            // A returned sensor whose value is null, NaN or infinite counts as missing.
            if (SensorValue.IsValid(sensorMetadata.Value))
            {
                entry.MarkAvailable(sensorMetadata.Value);
            }
            else if (skippedSensorIDs?.Contains(sensorID) != true)
            {
                // A skipped sensor returned with an invalid value gets no miss and keeps its
                // previous value and stale flag.
                entry.MarkMissing(_missingValueRemovalThreshold, _missingValueStaleThreshold);
            }
        }

        foreach (SensorEntry entry in _entries.Values)
        {
            // Only keys absent from this refresh are handled here, so a returned sensor with an
            // invalid value is not counted twice.
            if (!_seenSensorIDs.Contains(entry.Sensor.ID) && skippedSensorIDs?.Contains(entry.Sensor.ID) != true)
            {
                entry.MarkMissing(_missingValueRemovalThreshold, _missingValueStaleThreshold);
            }
        }

        // Removal discards an entry's history. If its ID returns later, it gets a new
        // LifecycleSensor object and a new sequence number.
        RemoveHiddenEntries();
        RebuildVisibleSensors();
    }

    private static int CompareEntryDisplayOrder(SensorEntry left, SensorEntry right)
    {
        int result = left.DisplayOrder.CompareTo(right.DisplayOrder);
        // Ties arise because absent entries keep the display order from an earlier pass. Example:
        // absent C at 2 and new D at 2 sort by creation, so C comes first.
        return result != 0 ? result : left.Sequence.CompareTo(right.Sequence);
    }

    private void RebuildVisibleSensors()
    {
        // The list is refilled in place, so the Sensors property keeps returning the same list
        // object.
        _sensors.Clear();
        _orderedEntries.Clear();
        foreach (SensorEntry entry in _entries.Values)
        {
            if (entry.IsVisible)
            {
                _orderedEntries.Add(entry);
            }
        }

        _orderedEntries.Sort(s_entryDisplayOrderComparison);
        foreach (SensorEntry entry in _orderedEntries)
        {
            _sensors.Add(entry.Sensor);
        }
    }

    private void RemoveHiddenEntries()
    {
        // Keys are collected first because removing from a Dictionary while enumerating it throws.
        _hiddenSensorIDs.Clear();
        foreach (KeyValuePair<string, SensorEntry> pair in _entries)
        {
            if (!pair.Value.IsVisible)
            {
                _hiddenSensorIDs.Add(pair.Key);
            }
        }

        foreach (string sensorID in _hiddenSensorIDs)
        {
            _entries.Remove(sensorID);
        }

        _hiddenSensorIDs.Clear();
    }

    /// <summary>
    /// The object callers keep between passes. Its ID never changes, Name reads through to the
    /// driver sensor stored by the last UpdateMetadata, and type and unit are copied on each
    /// update.
    /// </summary>
    private sealed class LifecycleSensor : ISensor, ISensorLifecycleState
    {
        private ISensor? _metadataSource;

        public LifecycleSensor(string id, int staleAfterMissingValues)
        {
            ID = id;
            StaleAfterMissingValues = staleAfterMissingValues;
        }

        public string ID { get; }

        public string Name => _metadataSource?.Name ?? string.Empty;

        public SensorType SensorType { get; set; }

        public string Unit { get; set; } = string.Empty;

        public double? Value { get; set; }

        public bool IsStale { get; set; }

        public double? LastValidValue { get; set; }

        /// <summary>
        /// Holds the normalized stale threshold in effect when the sensor was created.
        /// </summary>
        public int StaleAfterMissingValues { get; }

        public void UpdateMetadata(ISensor sensor)
        {
            _metadataSource = sensor;
            SensorType = sensor.SensorType;
            Unit = sensor.Unit ?? string.Empty;
        }
    }

    private sealed class SensorEntry
    {
        public SensorEntry(string id, long sequence, int staleAfterMissingValues)
        {
            Sensor = new LifecycleSensor(id, staleAfterMissingValues);
            Sequence = sequence;
            // Sorts last until the sensor is placed by a refresh.
            DisplayOrder = int.MaxValue;
        }

        public LifecycleSensor Sensor { get; }

        public long Sequence { get; }

        public int DisplayOrder { get; set; }

        public bool HasPublishedValue { get; private set; }

        public bool IsVisible { get; private set; }

        public int MissingValueCount { get; private set; }

        public void UpdateMetadata(ISensor sensor)
        {
            Sensor.UpdateMetadata(sensor);
        }

        public void MarkAvailable(double? value)
        {
            HasPublishedValue = true;
            IsVisible = true;
            MissingValueCount = 0;
            Sensor.Value = value;
            Sensor.LastValidValue = value;
            Sensor.IsStale = false;
        }

        public void MarkMissing(int missingValueRemovalThreshold, int missingValueStaleThreshold)
        {
            // Value is cleared on every miss, while LastValidValue keeps the last good reading.
            Sensor.Value = null;

            // Hardware may legitimately return no value on its first refresh while the device is idle.
            // Keep that sensor hidden until it has produced one valid value.
            if (!HasPublishedValue)
            {
                IsVisible = false;
                return;
            }

            // The count saturates at int.MaxValue, so it cannot overflow while removal is
            // disabled.
            if (MissingValueCount < int.MaxValue)
            {
                MissingValueCount++;
            }

            // Example: with stale 5 and removal 50, the fifth consecutive miss sets IsStale and
            // the fiftieth hides the sensor, which is then removed in the same pass. A threshold
            // of 0 disables that step.
            Sensor.IsStale = missingValueStaleThreshold > 0 && MissingValueCount >= missingValueStaleThreshold;
            IsVisible = missingValueRemovalThreshold == 0 || MissingValueCount < missingValueRemovalThreshold;
        }
    }
}
