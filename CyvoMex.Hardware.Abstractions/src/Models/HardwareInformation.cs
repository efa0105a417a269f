/*
 * Immutable record of one item of hardware information, either a scalar value or a List node
 * holding child records. Both public constructors pass through one private constructor. That
 * constructor rejects a blank ID, requires a raw value for numeric kinds and turns null text into
 * empty strings.
 */
namespace CyvoMex.Hardware.Abstractions.Models;

using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;

public sealed class HardwareInformation : IHardwareInformation
{
    public HardwareInformation(string informationID, string name, string category, HardwareInformationKind informationKind, string value, string rawValue = "")
        : this(informationID, name, category, informationKind, value, rawValue, Array.Empty<IHardwareInformation>())
    {
    }

    /// <summary>
    /// Creates a List node. The empty raw value it passes is replaced by the display value further
    /// down.
    /// </summary>
    public HardwareInformation(string informationID, string name, string category, IReadOnlyList<IHardwareInformation> children, string value = "")
        : this(informationID, name, category, HardwareInformationKind.List, value, string.Empty, children)
    {
    }

    private HardwareInformation(
        string informationID,
        string name,
        string category,
        HardwareInformationKind informationKind,
        string value,
        string rawValue,
        IReadOnlyList<IHardwareInformation>? children)
    {
        ID = !string.IsNullOrWhiteSpace(informationID)
            ? informationID
            : throw new ArgumentException("The information ID must not be empty.", nameof(informationID));
        // Integer and Number entries must supply a non-blank raw value. Every other kind may leave
        // it empty.
        if (informationKind is HardwareInformationKind.Integer or HardwareInformationKind.Number &&
            string.IsNullOrWhiteSpace(rawValue))
        {
            throw new ArgumentException("Numeric hardware information requires an unformatted raw value.", nameof(rawValue));
        }
        Name = name ?? string.Empty;
        Category = category ?? string.Empty;
        InformationKind = informationKind;
        Value = value ?? string.Empty;
        // An empty raw value falls back to Value, so RawValue is empty only when Value is empty
        // too.
        RawValue = string.IsNullOrEmpty(rawValue) ? Value : rawValue;
        // Null children are dropped and the rest are copied into a new read-only array, so later
        // edits to the caller's list do not show here.
        Children = Array.AsReadOnly((children ?? Array.Empty<IHardwareInformation>())
            .Where(child => child is not null).ToArray());
    }

    public string ID { get; }

    public string Name { get; }

    public string Category { get; }

    public HardwareInformationKind InformationKind { get; }

    public string Value { get; }

    public string RawValue { get; }

    public IReadOnlyList<IHardwareInformation> Children { get; }
}
