/*
 * A mutable holder for one module's decoded SPD identity: manufacturer and DRAM details, part and
 * serial numbers, organization, CRC, voltages, capacity, timings, raw fields and extension
 * profiles. The constructor and initializers supply empty strings, empty collections and a fresh
 * timing object. Readers see no null until a setter assigns one.
 */
using System.Collections.Generic;
using CyvoMex.Hardware.Memory.Enums;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class MemoryStaticData
{
    public MemoryStaticData()
    {
        SPDFields = [];
        ExtensionProfiles = [];
        Voltages = [];
        SDRAMTimings = new MemoryTimingData();
    }

    public string SPDRevision { get; set; } = string.Empty;
    public string ModuleType { get; set; } = string.Empty;
    public string ModuleManufacturerID { get; set; } = string.Empty;
    public string ModuleManufacturer { get; set; } = string.Empty;
    public string ModuleManufacturingLocation { get; set; } = string.Empty;
    public string ModuleManufacturingDate { get; set; } = string.Empty;
    public string ModuleSerialNumber { get; set; } = string.Empty;
    public string ModulePartNumber { get; set; } = string.Empty;
    public string ModuleRevisionCode { get; set; } = string.Empty;
    public string DRAMManufacturerID { get; set; } = string.Empty;
    public string DRAMManufacturer { get; set; } = string.Empty;
    public string DRAMStepping { get; set; } = string.Empty;
    public string SDRAMDensityAndBanks { get; set; } = string.Empty;
    public string SDRAMAddressing { get; set; } = string.Empty;
    public string ModuleOrganization { get; set; } = string.Empty;
    public string ModuleMemoryBusWidth { get; set; } = string.Empty;
    public string BaseCRC { get; set; } = string.Empty;
    public MemoryType MemoryType { get; set; }
    /// <summary>
    /// Keeps the raw SPD type byte next to the decoded MemoryType enum.
    /// </summary>
    public byte SPDMemoryTypeCode { get; set; }
    public IReadOnlyList<MemoryVoltageData> Voltages { get; set; }
    /// <summary>
    /// Nullable, unlike the strings, so an unset capacity is distinct from zero.
    /// </summary>
    public double? CapacityGB { get; set; }
    /// <summary>
    /// A plain bool here, unlike the nullable thermal flags on MemoryModuleLocation and
    /// MemoryVolatileData.
    /// </summary>
    public bool HasThermalSensor { get; set; }
    public int SPDLength { get; set; }
    /// <summary>
    /// Nullable, so null is distinct from false; the CRC text itself is in BaseCRC.
    /// </summary>
    public bool? BaseCRCValid { get; set; }
    public MemoryTimingData SDRAMTimings { get; set; }
    public IReadOnlyList<MemorySPDField> SPDFields { get; set; }
    public IReadOnlyList<MemoryExtensionProfile> ExtensionProfiles { get; set; }
}
