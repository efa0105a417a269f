using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// One reading of a hardware; Value is null while no valid reading exists.
/// </summary>
public interface ISensor
{
    string ID { get; }
    string Name { get; }
    SensorType SensorType { get; }
    double? Value { get; }
    string Unit { get; }
}
