/*
 * Immutable record of a hardware state, either a scalar or a List node with child states. It is
 * built through one private constructor that rejects a blank ID and turns null text into empty
 * strings. Unlike HardwareInformation, no kind requires a raw value.
 */
namespace CyvoMex.Hardware.Abstractions.Models;

using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;

public sealed class HardwareState : IHardwareState
{
    public HardwareState(string stateID, string name, HardwareStateKind stateKind, string value, string rawValue = "")
        : this(stateID, name, stateKind, value, rawValue, Array.Empty<IHardwareState>())
    {
    }

    public HardwareState(string stateID, string name, IReadOnlyList<IHardwareState> children, string value = "")
        : this(stateID, name, HardwareStateKind.List, value, string.Empty, children)
    {
    }

    private HardwareState(
        string stateID,
        string name,
        HardwareStateKind stateKind,
        string value,
        string rawValue,
        IReadOnlyList<IHardwareState>? children)
    {
        ID = !string.IsNullOrWhiteSpace(stateID)
            ? stateID
            : throw new ArgumentException("The state ID must not be empty.", nameof(stateID));
        Name = name ?? string.Empty;
        StateKind = stateKind;
        Value = value ?? string.Empty;
        // RawValue does not fall back to Value here, so an empty raw value stays empty.
        RawValue = rawValue ?? string.Empty;
        // Null children are filtered out and the rest are copied into a new read-only array that
        // does not track the caller's list.
        Children = Array.AsReadOnly((children ?? Array.Empty<IHardwareState>())
            .Where(child => child is not null).ToArray());
    }

    public string ID { get; }

    public string Name { get; }

    public HardwareStateKind StateKind { get; }

    public string Value { get; }

    public string RawValue { get; }

    public IReadOnlyList<IHardwareState> Children { get; }
}
