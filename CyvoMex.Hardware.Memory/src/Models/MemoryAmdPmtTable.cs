namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Represents a raw AMD PMT SMU_Metrics table.
/// </summary>
public sealed class MemoryAmdPmtTable
{
  /// <summary>
  /// Gets or sets the SMU_Metrics version.
  /// </summary>
  public uint Version { get; set; }

  /// <summary>
  /// Gets or sets the raw table bytes.
  /// </summary>
  public byte[] Data { get; set; } = Array.Empty<byte>();
}
