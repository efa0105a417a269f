/*
 * A mutable description of one SMBus controller: its type, PCI identity, base address and feature
 * flags.
 */
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemorySMBusController
{
    public uint Index { get; set; }
    public MemorySMBusControllerType Type { get; set; }
    public uint PCIAddress { get; set; }
    public ushort VendorID { get; set; }
    public ushort DeviceID { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsExperimental { get; set; }
    public bool IsEnabled { get; set; }
    public bool HasSPDWriteProtection { get; set; }
    public ushort SMBusBaseAddress { get; set; }
    /// <summary>
    /// Defaults to 32 unless set, and Name defaults to empty rather than null.
    /// </summary>
    public ushort MaximumTransferLength { get; set; } = 32;
}
