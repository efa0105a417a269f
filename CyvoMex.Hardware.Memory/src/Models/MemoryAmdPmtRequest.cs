namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Describes the AMD SMUIO mailbox command sequence used to read PMTbootrom.
/// </summary>
public sealed class MemoryAmdPmtRequest
{
  /// <summary>
  /// Gets or sets the endpoint configuration.
  /// </summary>
  public MemoryAmdPmtConfiguration? Configuration { get; set; }

  /// <summary>
  /// Gets or sets the performance enable message.
  /// </summary>
  public uint EnableMessage { get; set; }

  /// <summary>
  /// Gets or sets the SMU version message.
  /// </summary>
  public uint VersionMessage { get; set; }

  /// <summary>
  /// Gets or sets the bootrom transfer message.
  /// </summary>
  public uint TransferMessage { get; set; }

  /// <summary>
  /// Gets or sets the bootrom transfer argument.
  /// </summary>
  public uint TransferArgument { get; set; }

  /// <summary>
  /// Gets or sets the DRAM address high register message.
  /// </summary>
  public uint SetMessage { get; set; }

  /// <summary>
  /// Gets or sets the DRAM address high register argument.
  /// </summary>
  public uint SetArgument { get; set; }

  /// <summary>
  /// Gets or sets the DRAM address low register message.
  /// </summary>
  public uint AddressMessage { get; set; }

  /// <summary>
  /// Gets or sets the DRAM address low register argument.
  /// </summary>
  public uint AddressArgument { get; set; }
}
