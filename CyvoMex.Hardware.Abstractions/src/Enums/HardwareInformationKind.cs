namespace CyvoMex.Hardware.Abstractions.Enums;

/// <summary>
/// What a HardwareInformation value holds; List nodes hold children.
/// </summary>
public enum HardwareInformationKind
{
    List,
    Integer,
    Number,
    Boolean,
    Capacity,
    Date,
    Identifier,
    Size,
    Text,
    Version
}
