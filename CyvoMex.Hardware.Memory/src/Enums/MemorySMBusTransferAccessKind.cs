namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents SMBus command-specific transfer access behavior.
/// </summary>
public enum MemorySMBusTransferAccessKind : byte
{
    /// <summary>
    /// Uses the selected command's normal read or write transfer behavior.
    /// </summary>
    Default,

    /// <summary>
    /// Performs process-call first-write, repeated-start, last-read behavior.
    /// </summary>
    ProcessCallRead
}
