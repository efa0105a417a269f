namespace CyvoMex.Hardware.Memory.Localization;

using System;

/// <summary>
/// Represents bounded memory text key.
/// </summary>
public enum MemoryTextKey
{
    /// <summary>
    /// Base text.
    /// </summary>
    CategoryBase,

    /// <summary>
    /// Connector text.
    /// </summary>
    CategoryConnector,

    /// <summary>
    /// Extended text.
    /// </summary>
    CategoryExtended,

    /// <summary>
    /// Byte 11 base module type section.
    /// </summary>
    BaseModuleTypeSection,

    /// <summary>
    /// Bytes 26-27 common module parameters.
    /// </summary>
    CommonModuleParameters,

    /// <summary>
    /// Bytes 72-79 connector mapping.
    /// </summary>
    ConnectorToSDRAMBitMapping,

    /// <summary>
    /// CRC description.
    /// </summary>
    CRC,

    /// <summary>
    /// Bytes 126-127 base section checksum.
    /// </summary>
    CRCForBaseConfigurationSection,

    /// <summary>
    /// Bytes 254-255 extended 0-509 checksum.
    /// </summary>
    CRCForSPDBytes0To509,

    /// <summary>
    /// Byte 2 DRAM device type.
    /// </summary>
    DRAMDeviceType,

    /// <summary>
    /// Bytes 320-389 DRAM manufacturer ID.
    /// </summary>
    DRAMManufacturerID,

    /// <summary>
    /// Bytes 512-639 extended function parameter block.
    /// </summary>
    ExtendedFunctionParameterBlock,

    /// <summary>
    /// Bytes 192-255 extended module type.
    /// </summary>
    ExtendedModuleType,

    /// <summary>
    /// Byte 14 FTB dividend and divisor.
    /// </summary>
    FineTimebaseDividendDivisor,

    /// <summary>
    /// Byte 34 timing fine offsets.
    /// </summary>
    FineTimingOffsets,

    /// <summary>
    /// Byte 5 first SDRAM addressing.
    /// </summary>
    FirstSDRAMAddressing,

    /// <summary>
    /// Byte 4 first SDRAM bank groups and banks.
    /// </summary>
    FirstSDRAMBankGroupsAndBanksPerBankGroup,

    /// <summary>
    /// Byte 3 first SDRAM density and package.
    /// </summary>
    FirstSDRAMDensityAndPackage,

    /// <summary>
    /// Byte 7 first SDRAM device width/package.
    /// </summary>
    FirstSDRAMIOWidth,

    /// <summary>
    /// Byte 15 key byte host bus command protocol type.
    /// </summary>
    KeyByteHostBusCommandProtocolType,

    /// <summary>
    /// Byte 3/192 key byte module type.
    /// </summary>
    KeyByteModuleType,

    /// <summary>
    /// Byte 17 medium timebase dividend.
    /// </summary>
    MediumTimebaseDividend,

    /// <summary>
    /// Byte 18 medium timebase divisor.
    /// </summary>
    MediumTimebaseDivisor,

    /// <summary>
    /// Bytes 320-389 module manufacturer ID.
    /// </summary>
    ModuleManufacturerID,

    /// <summary>
    /// Byte 11 module nominal voltage.
    /// </summary>
    ModuleNominalVoltage,

    /// <summary>
    /// Thermal sensor values.
    /// </summary>
    ModuleThermalSensor,

    /// <summary>
    /// Bytes 60-116 module type specific parameters.
    /// </summary>
    ModuleTypeSpecificSection,

    /// <summary>
    /// Byte 0 SPD bytes used and beta level.
    /// </summary>
    NumberOfBytesInSPDDeviceAndBetaLevel,

    /// <summary>
    /// Byte 512 SPD bytes used and size.
    /// </summary>
    NumberOfSPDBytesUsedAndSPDDeviceSize,

    /// <summary>
    /// Byte 130 SPD bytes written, device size, and CRC coverage.
    /// </summary>
    NumberOfSPDBytesWrittenDeviceSizeAndCRCCoverage,

    /// <summary>
    /// Byte 10 optional features.
    /// </summary>
    OtherSDRAMOptionalFeatures,

    /// <summary>
    /// Byte 13 refresh management and adaptive refresh.
    /// </summary>
    RefreshManagementAndAdaptiveRefreshManagement,

    /// <summary>
    /// Byte 12 activation counting, FDH, and temperature sense.
    /// </summary>
    SDRAMActivationCountingFaultHandlingAndTemperatureSense,

    /// <summary>
    /// Byte 6 SDRAM addressing.
    /// </summary>
    SDRAMAddressing,

    /// <summary>
    /// Bytes 32-33 SDRAM BL32 and PPR.
    /// </summary>
    SDRAMBL32AndPostPackageRepair,

    /// <summary>
    /// Byte 31 SDRAM density and banks.
    /// </summary>
    SDRAMDensityAndBanks,

    /// <summary>
    /// SDRAM device generation.
    /// </summary>
    SDRAMDeviceType,

    /// <summary>
    /// Byte 12 duty-cycle adjuster and PASR.
    /// </summary>
    SDRAMDutyCycleAdjusterAndPartialArraySelfRefresh,

    /// <summary>
    /// Bytes 136-137 maximum activate count.
    /// </summary>
    SDRAMMaximumActivateCount,

    /// <summary>
    /// SDRAM VDD voltage.
    /// </summary>
    SDRAMNominalVoltageVDD,

    /// <summary>
    /// SDRAM VDDQ voltage.
    /// </summary>
    SDRAMNominalVoltageVDDQ,

    /// <summary>
    /// SDRAM VPP voltage.
    /// </summary>
    SDRAMNominalVoltageVPP,

    /// <summary>
    /// Byte 8 optional features.
    /// </summary>
    SDRAMOptionalFeatures,

    /// <summary>
    /// Byte 9 primary package type.
    /// </summary>
    SDRAMPackageType,

    /// <summary>
    /// Byte 24 thermal options.
    /// </summary>
    SDRAMThermalAndRefreshOptions,

    /// <summary>
    /// Byte 131 static timing flags.
    /// </summary>
    SDRAMTiming,

    /// <summary>
    /// Byte 15 second/asymmetrical SDRAM addressing.
    /// </summary>
    SecondSDRAMAddressing,

    /// <summary>
    /// Byte 14 second SDRAM bank layout.
    /// </summary>
    SecondSDRAMBankGroupsAndBanksPerBankGroup,

    /// <summary>
    /// Byte 13 second SDRAM density and package.
    /// </summary>
    SecondSDRAMDensityAndPackage,

    /// <summary>
    /// Second SDRAM device width.
    /// </summary>
    SecondSDRAMIOWidth,

    /// <summary>
    /// Device 1 planar secondary package and placement.
    /// </summary>
    SecondarySDRAMPackageType,

    /// <summary>
    /// Byte 34 signed secondary and byte 45 fine timing.
    /// </summary>
    SecondaryTimingParameters,

    /// <summary>
    /// Byte 1 SPD revision.
    /// </summary>
    SPDRevisionForBaseConfigurationParameters,

    /// <summary>
    /// Byte 130 SPD revision.
    /// </summary>
    SPDRevisionForStandardModuleParameters,

    /// <summary>
    /// Base extension CRC coverage.
    /// </summary>
    StandardModuleParameters,

    /// <summary>
    /// MTB/FTB timing bases.
    /// </summary>
    Timebases,

    /// <summary>
    /// Primary timing minima.
    /// </summary>
    TRASminAndTRCmin
}
