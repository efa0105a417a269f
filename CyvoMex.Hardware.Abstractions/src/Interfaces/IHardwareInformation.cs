/*
 * One named and categorized information entry of a hardware, with a display Value and a RawValue;
 * entries nest through Children.
 */
using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

public interface IHardwareInformation
{
    string ID { get; }
    string Name { get; }
    string Category { get; }
    HardwareInformationKind InformationKind { get; }
    string Value { get; }
    string RawValue { get; }
    IReadOnlyList<IHardwareInformation> Children { get; }
}
