/*
 * A named state entry with a display value and a raw value; entries nest through Children as a
 * tree.
 */
using CyvoMex.Hardware.Abstractions.Enums;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

public interface IHardwareState
{
    string ID { get; }
    string Name { get; }
    HardwareStateKind StateKind { get; }
    string Value { get; }
    string RawValue { get; }
    IReadOnlyList<IHardwareState> Children { get; }
}
