/*
 * Holds one live reading of a memory module. Its ID is fixed at construction, while name, type,
 * value and unit are replaced together through Update.
 */
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Hardware.Memory.Hardware;

internal sealed class MemorySensor : ISensor
{
    private LocalizedSensorName _name;

    public MemorySensor(string id, string name, SensorType sensorType,
        double? value, string unit)
        : this(id, LocalizedSensorName.FromDefaultText(name), sensorType,
            value, unit)
    {
    }

    public MemorySensor(string id, LocalizedSensorName name,
        SensorType sensorType, double? value, string unit)
    {
        // A null ID becomes empty text, so ID never returns null.
        ID = id ?? string.Empty;
        Update(name, sensorType, value, unit);
    }

    public string ID { get; }
    public string Name => _name.Text;
    public SensorType SensorType { get; private set; }
    /// <summary>
    /// Value alone can also be changed from inside the assembly without touching the other fields.
    /// </summary>
    public double? Value { get; internal set; }
    public string Unit { get; private set; }
    internal void Update(LocalizedSensorName name, SensorType sensorType,
        double? value, string unit)
    {
        // A null name or unit becomes empty text, so Name and Unit never return null.
        _name = name ?? LocalizedSensorName.FromDefaultText(string.Empty);
        SensorType = sensorType;
        Value = value;
        Unit = unit ?? string.Empty;
    }
}
