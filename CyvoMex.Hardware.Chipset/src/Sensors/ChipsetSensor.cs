/*
 * Holds a chipset sensor's state. The ID, type and unit are fixed at construction, the display
 * name is looked up through localization, and Value can only be set from inside this assembly.
 */
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Hardware.Chipset.Sensors;

public sealed class ChipsetSensor : ISensor
{
    private readonly LocalizedSensorName _name;
    internal ChipsetSensor(string id, SensorNameKey name, SensorType type, string unit)
    {
        // A null id throws, while a null unit is stored as an empty string.
        ID = id ?? throw new ArgumentNullException(nameof(id));
        _name = new LocalizedSensorName(name);
        SensorType = type;
        Unit = unit ?? string.Empty;
    }

    public string ID { get; }
    public string Name => _name.Text;
    public SensorType SensorType { get; }
    public double? Value { get; internal set; }
    public string Unit { get; }
}
