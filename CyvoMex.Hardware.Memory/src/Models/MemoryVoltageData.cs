/*
 * Immutable description of one SPD voltage entry: the SPD byte offset, rail, optional volts,
 * capability flags, raw byte and data kind, plus an optional regulator index and the rails that
 * regulator supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryVoltageData
{
    public MemoryVoltageData(
        int spdByteOffset,
        MemoryVoltageRail rail,
        double? voltageVolts,
        MemoryVoltageCapability capabilities,
        byte rawByte,
        MemoryVoltageDataKind dataKind = MemoryVoltageDataKind.Voltage,
        int? regulatorIndex = null,
        IReadOnlyList<MemoryVoltageRail>? suppliedRails = null)
    {
        SPDByteOffset = spdByteOffset;
        Rail = rail;
        VoltageVolts = voltageVolts;
        Capabilities = capabilities;
        RawByte = rawByte;
        DataKind = dataKind;
        RegulatorIndex = regulatorIndex;
        // Null becomes empty; the copy is wrapped read-only, so neither the caller's list nor a
        // cast can change it.
        SuppliedRails = Array.AsReadOnly((suppliedRails ?? []).ToArray());
    }

    public MemoryVoltageCapability Capabilities { get; }
    public MemoryVoltageDataKind DataKind { get; }
    public byte RawByte { get; }
    public int? RegulatorIndex { get; }
    public MemoryVoltageRail Rail { get; }
    public int SPDByteOffset { get; }
    public IReadOnlyList<MemoryVoltageRail> SuppliedRails { get; }
    public double? VoltageVolts { get; }
}
