namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Describes one AMD PMT SMUIO mailbox endpoint as read from PCI configuration space.
/// </summary>
public sealed class MemoryAmdPmtConfiguration
{
  /// <summary>
  /// Gets or sets the selected PCI bus number.
  /// </summary>
  public byte Bus { get; set; }

  /// <summary>
  /// Gets or sets the selected PCI device number.
  /// </summary>
  public byte Device { get; set; }

  /// <summary>
  /// Gets or sets the selected PCI function number.
  /// </summary>
  public byte Function { get; set; }

  /// <summary>
  /// Gets or sets the mailbox message register offset.
  /// </summary>
  public uint MessageRegister { get; set; }

  /// <summary>
  /// Gets or sets the mailbox response register offset.
  /// </summary>
  public uint ResponseRegister { get; set; }

  /// <summary>
  /// Gets or sets the mailbox argument register offsets.
  /// </summary>
  public IReadOnlyList<uint> ArgumentRegisters { get; set; } = Array.Empty<uint>();
}
