/*
 * Holds one PMIC telemetry reading: the converted value with its unit and sensor type, plus the
 * bus address, register, optional selector and raw byte it was read from. The name is kept as a
 * LocalizedSensorName. Name returns its Text, and LocalizedName exposes the object itself inside
 * the assembly. The string constructor wraps plain text with FromDefaultText and chains to the
 * main constructor.
 */
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Localization;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryPMICTelemetryData
{
    private readonly LocalizedSensorName _name;

    public MemoryPMICTelemetryData(
        string name,
        SensorType sensorType,
        double value,
        string unit,
        ushort address,
        ushort register,
        byte? selector,
        byte rawValue,
        string source)
        : this(
            LocalizedSensorName.FromDefaultText(name),
            sensorType,
            value,
            unit,
            address,
            register,
            selector,
            rawValue,
            source)
    {
    }

    public MemoryPMICTelemetryData(
        LocalizedSensorName name,
        SensorType sensorType,
        double value,
        string unit,
        ushort address,
        ushort register,
        byte? selector,
        byte rawValue,
        string source)
    {
        // Null name, unit or source is replaced with an empty value, so none of the string getters
        // return null.
        _name = name ?? LocalizedSensorName.FromDefaultText(string.Empty);
        SensorType = sensorType;
        Value = value;
        Unit = unit ?? string.Empty;
        Address = address;
        Register = register;
        Selector = selector;
        RawValue = rawValue;
        Source = source ?? string.Empty;
    }

    public string Name => _name.Text;
    public SensorType SensorType { get; }
    public double Value { get; }
    public string Unit { get; }
    public ushort Address { get; }
    public ushort Register { get; }
    public byte? Selector { get; }
    public byte RawValue { get; }
    public string Source { get; }

    /// <summary>
    /// Gives internal code the name object itself rather than its current text.
    /// </summary>
    internal LocalizedSensorName LocalizedName => _name;
}
