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
    /// <summary>
    /// Lets the access object choose the transfer, page-aware at SPD addresses.
    /// </summary>
    AutoOptimize,
    /// <summary>
    /// SPD block read in page-aware chunks.
    /// </summary>
    BlockRead,
}
