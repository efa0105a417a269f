using CyvoMex.Driver.Models;
using CyvoMex.Hardware.Memory.Models;
using System.Collections.Generic;

namespace CyvoMex.Hardware.Memory.Access;

/// <summary>
/// Represents memory controller access.
/// </summary>
public interface IMemoryControllerAccess
{
    /// <summary>
    /// Executes processor specific cpuid instruction.
    /// </summary>
    bool TryExecuteCPUID(MemoryProcessorTarget target, uint leaf, uint subleaf, out MemoryCpuidRegisters registers, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads processor specific package model specific register.
    /// </summary>
    bool TryReadMSR(MemoryProcessorTarget target, uint register, out ulong value, out DriverIoctlFailure? failure);

    /// <summary>
    /// Measures processor clock rate.
    /// </summary>
    bool TryMeasureClock(MemoryProcessorTarget target, Enums.MemoryClockMeasurementKind kind, uint durationMicroseconds, out MemoryClockMeasurement measurement, out DriverIoctlFailure? failure);

    /// <summary>
    /// Gets AMD PMT configuration.
    /// </summary>
    bool TryGetAmdPMTConfiguration(uint hostBridgeIndex, out MemoryAmdPmtConfiguration configuration, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads one AMD PMT table.
    /// </summary>
    bool TryReadAmdPMT(MemoryAmdPmtRequest request, out MemoryAmdPmtTable table, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads information from AMD's SMN mailbox.
    /// </summary>
    bool TryReadAmdSMN(uint hostBridgeIndex, uint register, out uint value, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads AMD PCI Configuration.
    /// </summary>
    bool TryReadAmdPciConfiguration(byte bus, byte device, byte function, ushort offset, byte width, out uint value, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads PCI Configuration.
    /// </summary>
    bool TryReadPciConfiguration(uint address, uint offset, byte width, out ulong value, out DriverIoctlFailure? failure);

    /// <summary>
    /// Gets currently known System Management Bus controllers.
    /// </summary>
    bool TryGetSMBusControllers(out IReadOnlyList<MemorySMBusController> controllers, out DriverIoctlFailure? failure);

    /// <summary>
    /// Reads Intel Memory Controller Hub register.
    /// </summary>
    bool TryReadIntelMCHBAR(ushort segment, byte bus, byte device, byte function, byte barRegister, byte width, uint registerOffset, out ulong value, out DriverIoctlFailure? failure);
}
