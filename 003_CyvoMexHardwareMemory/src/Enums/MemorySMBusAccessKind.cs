namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents storage access kind.
/// </summary>
public enum MemorySMBusAccessKind : byte
{
    /// <summary>
    /// Default.
    /// </summary>
    Default,
    /// <summary>
    /// XMP/SPD hub register access.
    /// </summary>
    SPDHubRegister,
}
