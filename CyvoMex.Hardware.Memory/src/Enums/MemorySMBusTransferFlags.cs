namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents SMBus transfer interpretation flags.
/// </summary>
public enum MemorySMBusTransferFlags : byte
{
    /// <summary>
    /// No transfer interpretation flags.
    /// </summary>
    None,

    /// <summary>
    /// Interprets the 16-bit data word with bytes swapped before the normal
    /// Linux low-byte/high-byte access is performed.
    /// </summary>
    WordSwap = 1
}
