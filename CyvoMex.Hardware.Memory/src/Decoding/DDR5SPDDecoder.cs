/*
 * Validates a DDR5 SPD dump and decodes it into a MemoryStaticData model. Decode first checks the
 * array against the fixed minimum and against the length from byte 0. It then fills the model from
 * fixed offsets: helper methods here give capacity, timings, CAS latencies and module type, and
 * the shared SPD utilities give manufacturer, date, serial and raw labelled fields. Finally it
 * compares the stored base CRC with one computed over bytes 0 to 509. IsBaseSectionPlausible runs
 * the same checksum comparison on its own, as a quick check that does not decode anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyvoMex.Core;
using CyvoMex.Core.Extensions;
using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Localization;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Decoding;

/// <summary>
/// Decodes DDR5 SPD dumps into a memory module instance.
/// </summary>
public static class DDR5SPDDecoder
{
    #region Constants

    /// <summary>
    /// Minimum supported DDR5 SPD length.
    /// </summary>
    public const int MinimumSPDLength = 1024;

    /// <summary>
    /// Maximum supported DDR5 SPD length.
    /// </summary>
    public const int MaximumSPDLength = 2048;

    /// <summary>
    /// Default DDR5 SPD length assumed when byte 0 is incomplete or unavailable.
    /// </summary>
    public const int SPDLength = MinimumSPDLength;

    #endregion

    #region Public methods

    /// <summary>
    /// Decodes a DDR5 SPD information model.
    /// </summary>
    public static MemoryStaticData Decode(byte[] SPD)
    {
        // A null dump is rejected before any length or byte access.
        if (SPD == null)
        {
            throw new ArgumentNullException(nameof(SPD));
        }

        // The fixed 1024-byte floor lets every later fixed offset be read without its own bounds
        // check, up to byte 554 and the capacity bytes 233 and 234.
        if (SPD.Length < MinimumSPDLength)
        {
            throw new ArgumentException("A DDR5 SPD dump must contain at least 1024 bytes.", nameof(SPD));
        }

        // The length from byte 0 may demand more than the floor. If byte 0 announces 2048 bytes, a
        // 1024-byte array is rejected by the next check.
        int spdLength = DecodeSPDLength(SPD);

        if (SPD.Length < spdLength)
        {
            throw new ArgumentException("The DDR5 SPD dump is shorter than the length encoded in byte 0.", nameof(SPD));
        }

        // Both the module maker and the DRAM maker are read as an ID and a name from the same
        // offset: 512 for the module, 552 for the DRAM.
        string moduleManufacturerId = SPDDecoderUtilities.DecodeManufacturerID(SPD, 512);
        string moduleManufacturerName = SPDDecoderUtilities.DecodeManufacturerName(SPD, 512);
        string dramManufacturerId = SPDDecoderUtilities.DecodeManufacturerID(SPD, 552);
        string dramManufacturerName = SPDDecoderUtilities.DecodeManufacturerName(SPD, 552);

        // The model is built in one initializer. The base CRC fields are set afterwards because
        // they need two separate reads and a comparison.
        MemoryStaticData module = new MemoryStaticData
        {
            MemoryType = MemoryType.DDR5,
            SPDLength = spdLength,
            SPDMemoryTypeCode = SPD[2],
            SPDRevision = SPDDecoderUtilities.DecodeRevision(SPD[1]),
            ModuleType = DecodeModuleType(SPD[3]),
            SDRAMDensityAndBanks = StringUtilities.FormatHex(SPD[4]),
            SDRAMAddressing = StringUtilities.FormatHex(SPD[5]),
            ModuleOrganization = SPD.HasRange(234, 1) ? StringUtilities.FormatHex(SPD[234]) : string.Empty,
            ModuleMemoryBusWidth = SPD.HasRange(235, 1) ? StringUtilities.FormatHex(SPD[235]) : string.Empty,
            CapacityGB = DecodeCapacityGB(SPD),
            HasThermalSensor = false,
            ModuleManufacturerID = moduleManufacturerId,
            ModuleManufacturer = string.IsNullOrWhiteSpace(moduleManufacturerName) ? moduleManufacturerId : moduleManufacturerName,
            ModuleManufacturingLocation = StringUtilities.FormatHex(SPD[514]),
            ModuleManufacturingDate = SPDDecoderUtilities.DecodeManufacturingDate(SPD, 515),
            ModuleSerialNumber = SPDDecoderUtilities.DecodeSerialNumber(SPD, 517, 4),
            ModulePartNumber = StringUtilities.DecodeASCII(SPD, 521, 30),
            ModuleRevisionCode = StringUtilities.FormatHex(SPD[551]),
            DRAMManufacturerID = dramManufacturerId,
            DRAMManufacturer = string.IsNullOrWhiteSpace(dramManufacturerName) ? dramManufacturerId : dramManufacturerName,
            DRAMStepping = StringUtilities.FormatHex(SPD[554]),
            SDRAMTimings = DecodeTimings(SPD),
            Voltages = MemoryVoltageDecoder.DecodeDDR5ModuleVoltages(SPD),
            SPDFields = SPDFieldReader.Read(SPD, s_fields),
            ExtensionProfiles = MemoryExtensionProfileDecoder.Decode(SPD)
        };

        // The stored checksum sits in bytes 510 and 511 in little-endian order. The computed one
        // covers the 510 bytes before it, so the checksum bytes are not part of their own input.
        ushort storedBaseCRC = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 510);
        ushort calculatedBaseCRC = SPDDecoderUtilities.CalculateCRC16(SPD, 0, 510);

        // Both values go into a readable text so a mismatch can be inspected. BaseCRCValid holds
        // the plain true or false result of the same comparison.
        module.BaseCRC = $"stored={StringUtilities.FormatHex(storedBaseCRC)}, calculated={StringUtilities.FormatHex(calculatedBaseCRC)}";
        module.BaseCRCValid = storedBaseCRC == calculatedBaseCRC;

        // A checksum mismatch does not stop decoding. The model is returned in every case, and
        // callers must read BaseCRCValid themselves.
        return module;
    }

    /// <summary>
    /// Decodes the SPD length from byte 0.
    /// </summary>
    public static int DecodeSPDLength(byte[] SPD)
    {
        // Null or empty input falls back to the 1024-byte default and never throws, unlike Decode.
        if (SPD == null || SPD.Length == 0)
        {
            return SPDLength;
        }

        // Only bits 4 to 6 of byte 0 select the length; bit 7 and the low nibble are masked away.
        // For example, 0x30 gives (0x30 >> 4) & 0x07 = 3, and 0x40 gives 4.
        byte spdBytesTotal = (byte)((SPD[0] >> 4) & 0x07);

        switch (spdBytesTotal)
        {
            // Codes 1 and 2 give 256 and 512. These are below the 1024 floor, so Decode's own
            // length check is what still rejects short arrays.
            case 1:
                return 256;
            case 2:
                return 512;
            // Code 3 maps to the 1024-byte minimum and code 4 to the 2048-byte maximum.
            case 3:
                return MinimumSPDLength;
            case 4:
                return MaximumSPDLength;
            // Codes 0, 5, 6 and 7 use the actual array length when it is at least 1024, and 1024
            // otherwise. A 1500-byte array with code 0 therefore reports 1500.
            default:
                return SPD.Length >= MinimumSPDLength ? SPD.Length : MinimumSPDLength;
        }
    }

    /// <summary>
    /// Checks whether the base section is plausible.
    /// </summary>
    public static bool IsBaseSectionPlausible(byte[] SPD)
    {
        // The range check must pass before byte 2 and the checksum bytes 510 and 511 are touched.
        if (!SPD.HasRange(0, 512))
        {
            return false;
        }

        // Byte 2 must be one of two accepted codes, 0x12 or 0x13. Any other value fails before the
        // checksum is computed.
        if (SPD[2] != 0x12 && SPD[2] != 0x13)
        {
            return false;
        }

        ushort storedCRC = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 510);

        // A stored checksum of zero counts as implausible even if the computed value were also
        // zero.
        if (storedCRC == 0)
        {
            return false;
        }

        // The same CRC16 over bytes 0 to 509 is used here as in Decode, so the two methods agree
        // on what a valid base section is.
        ushort calculatedCRC = SPDDecoderUtilities.CalculateCRC16(SPD, 0, 510);

        // The base section is plausible only when the range, byte 2 and the non-zero checksum
        // checks pass and the checksum matches.
        return storedCRC == calculatedCRC;
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Decodes the DDR5 capacity in GB.
    /// </summary>
    internal static double? DecodeCapacityGB(byte[] SPD)
    {
        // Bytes 4 and 8 describe the first and second die package, and bytes 233 and 234 give the
        // row and rank information. Decode's length floor covers all four indices.
        byte firstDiePackage = SPD[4];
        int secondDiePackage = SPD[8];
        int rowsColumns = SPD[233];
        int moduleOrganization = SPD[234];

        // Each package byte is split the same way: the density code comes from the low field (bits
        // 0 to 4) and the die-count code from bits 5 to 7.
        int firstDensity = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(firstDiePackage, 0, 4);
        int firstPackageDies = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(firstDiePackage, 5, 7);
        int secondDensity = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(secondDiePackage, 0, 4);
        int secondPackageDies = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(secondDiePackage, 5, 7);

        int rowAddressBits = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(rowsColumns, 1, 3);
        // A single bit, bit 6 of byte 234, chooses between one package type and a mix of both.
        // Bits 3 to 5 of byte 234 hold the rank code.
        int rankMix = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(moduleOrganization, 6, 6);
        int ranksBits = CyvoMex.Core.BitOperations.BitHandler.GetBits<int>(moduleOrganization, 3, 5);

        // Worked example with one package type: density code 4, die code 0, row code 0 and rank
        // code 1 give 1 × 16 × 1 × 2 = 32.
        if (rankMix == 0)
        {
            return GetDies(firstPackageDies) * GetDensityPerDieGB(firstDensity) * GetRows(rowAddressBits) * GetRanks(ranksBits);
        }

        // In the mixed case, the two package capacities are added first and the sum is then scaled
        // by rows and ranks. Unknown codes map to 0 in the helpers, so they give a capacity of 0
        // rather than null.
        if (rankMix == 1)
        {
            return (GetDies(firstPackageDies) * GetDensityPerDieGB(firstDensity) + GetDies(secondPackageDies) * GetDensityPerDieGB(secondDensity)) * GetRows(rowAddressBits) * GetRanks(ranksBits);
        }

        // Null is returned for any rank-mix value other than 0 or 1.
        return null;
    }

    /// <summary>
    /// Decodes base timing values.
    /// </summary>
    internal static MemoryTimingData DecodeTimings(byte[] SPD)
    {
        // Cycle times and the core timings are 16-bit little-endian counts scaled by 0.001, so a
        // stored 416 becomes 0.416 ns. The refresh recovery fields from offset 42 onward are
        // stored as the raw 16-bit value with no scaling.
        return new MemoryTimingData
        {
            MediumTimeBaseNanoseconds = 1.0m,
            FineTimeBaseNanoseconds = 0.001m,
            MinimumCycleTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 20) * 0.001m,
            MaximumCycleTimeNanoseconds = (SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 22) * 0.001m),
            CASLatenciesSupported = DecodeCASLatencies(SPD),
            MinimumCASLatencyTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 30) * 0.001m,
            MinimumRASToCASDelayTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 32) * 0.001m,
            MinimumRowPrechargeDelayTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 34) * 0.001m,
            MinimumActiveToPrechargeDelayTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 36) * 0.001m,
            MinimumActiveToActiveRefreshDelayTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 38) * 0.001m,
            MinimumWriteRecoveryTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 40) * 0.001m,
            MinimumRefreshRecoveryDelayTime1Nanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 42),
            MinimumRefreshRecoveryDelayTime2Nanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 44),
            SameBankRefreshRecoveryTimeNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 46),
            NormalRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 48),
            FineGranularityRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 50),
            SameBankRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 52)
        };
    }

    /// <summary>
    /// Decodes supported CAS latencies.
    /// </summary>
    internal static IReadOnlyList<int> DecodeCASLatencies(byte[] SPD)
    {
        // Five bytes, 24 to 28, are packed into one 40-bit mask. Byte 24 supplies the lowest eight
        // bits.
        ulong casLatencies = 0;

        for (int i = 0; i < 5; i++)
        {
            // The cast to ulong comes before the shift. Shifts of up to 32 bits, for byte 28,
            // would otherwise overflow a 32-bit int.
            casLatencies |= (ulong)SPD[24 + i] << (i * 8);
        }

        List<int> values = new List<int>();

        // Each set bit n stands for CAS latency 20 + 2n, so bit 0 is 20 and bit 39 is 98. If byte
        // 24 is 0x05, the result is 20 and 24.
        for (int bit = 0; bit < 40; bit++)
        {
            if ((casLatencies & (1UL << bit)) != 0)
            {
                values.Add(20 + (bit * 2));
            }
        }

        // The list is in ascending order. It is empty when all five bytes are zero.
        return values;
    }

    /// <summary>
    /// Gets the die count.
    /// </summary>
    internal static int GetDies(int rawValue)
    {
        // Maps the 3-bit die code to a die count. Codes 1 and 2 both give 2.
        switch (rawValue)
        {
            case 0:
                return 1;
            case 1:
            case 2:
                return 2;
            case 3:
                return 4;
            case 4:
                return 8;
            case 5:
                return 16;
            // Codes 6 and 7 give 0 dies, which makes the capacity product 0.
            default:
                return 0;
        }
    }

    /// <summary>
    /// Gets die density in GB.
    /// </summary>
    internal static double GetDensityPerDieGB(int rawValue)
    {
        // Maps the density code to GB per die. Code 0 and anything above 8 give 0, so the capacity
        // product becomes 0.
        switch (rawValue)
        {
            case 1:
                return 4d;
            case 2:
                return 8d;
            case 3:
                return 12d;
            case 4:
                return 16d;
            case 5:
                return 24d;
            case 6:
                return 32d;
            case 7:
                return 48d;
            case 8:
                return 64d;
            default:
                return 0d;
        }
    }

    /// <summary>
    /// Gets additional row count.
    /// </summary>
    internal static int GetRows(int rawValue)
    {
        // Maps the 3-bit field from byte 233 to a multiplier in the capacity product. Code 4 gives
        // 3, and code 0 and codes 5 to 7 give 1, so the product is left unchanged.
        switch (rawValue)
        {
            case 1:
                return 1;
            case 2:
                return 2;
            case 3:
                return 4;
            case 4:
                return 3;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Gets rank count.
    /// </summary>
    internal static int GetRanks(int rawValue)
    {
        // The 3-bit rank code is zero-based: code 0 means one rank and code 7 means eight.
        return rawValue + 1;
    }

    /// <summary>
    /// Decodes JEDEC DDR5 module type.
    /// </summary>
    internal static string DecodeModuleType(byte value)
    {
        // Only the low nibble selects the name, so 0x12 decodes as UDIMM. The fallback, however,
        // formats the whole byte, so 0x08 is shown as its hex value.
        switch (value & 0x0F)
        {
            case 0x01:
                return "RDIMM";
            case 0x02:
                return "UDIMM";
            case 0x03:
                return "SO-DIMM";
            case 0x04:
                return "LRDIMM";
            case 0x05:
                return "CUDIMM";
            case 0x06:
                return "CSODIMM";
            case 0x07:
                // Code 0x07 returns a single combined label for two module types, because the code
                // does not tell them apart.
                return "MRDIMM / DDIMM";
            case 0x0B:
                return "Solder Down";
            default:
                return StringUtilities.FormatHex(value);
        }
    }

    #endregion

    #region Private fields

    /// <summary>
    /// Static DDR5 SPD Object fields.
    /// </summary>
    private static readonly SPDFieldDefinition[] s_fields =
        {
            new SPDFieldDefinition(0, 1, MemoryTextKey.CategoryBase, MemoryTextKey.NumberOfBytesInSPDDeviceAndBetaLevel, null),
            new SPDFieldDefinition(1, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SPDRevisionForBaseConfigurationParameters, value => SPDDecoderUtilities.DecodeRevision(value[0])),
            new SPDFieldDefinition(2, 1, MemoryTextKey.CategoryBase, MemoryTextKey.KeyByteHostBusCommandProtocolType, value => SPDDecoderUtilities.DecodeSPDMemoryType(value[0])),
            new SPDFieldDefinition(3, 1, MemoryTextKey.CategoryBase, MemoryTextKey.KeyByteModuleType, value => DecodeModuleType(value[0])),
            new SPDFieldDefinition(4, 1, MemoryTextKey.CategoryBase, MemoryTextKey.FirstSDRAMDensityAndPackage, null),
            new SPDFieldDefinition(5, 1, MemoryTextKey.CategoryBase, MemoryTextKey.FirstSDRAMAddressing, null),
            new SPDFieldDefinition(6, 1, MemoryTextKey.CategoryBase, MemoryTextKey.FirstSDRAMIOWidth, null),
            new SPDFieldDefinition(7, 1, MemoryTextKey.CategoryBase, MemoryTextKey.FirstSDRAMBankGroupsAndBanksPerBankGroup, null),
            new SPDFieldDefinition(8, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SecondSDRAMDensityAndPackage, null),
            new SPDFieldDefinition(9, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SecondSDRAMAddressing, null),
            new SPDFieldDefinition(10, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SecondSDRAMIOWidth, null),
            new SPDFieldDefinition(11, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SecondSDRAMBankGroupsAndBanksPerBankGroup, null),
            new SPDFieldDefinition(12, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMBL32AndPostPackageRepair, null),
            new SPDFieldDefinition(13, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMDutyCycleAdjusterAndPartialArraySelfRefresh, null),
            new SPDFieldDefinition(14, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMActivationCountingFaultHandlingAndTemperatureSense, null),
            new SPDFieldDefinition(16, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMNominalVoltageVDD, null),
            new SPDFieldDefinition(17, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMNominalVoltageVDDQ, null),
            new SPDFieldDefinition(18, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMNominalVoltageVPP, null),
            new SPDFieldDefinition(19, 1, HardwareTextKey.Timings, MemoryTextKey.SDRAMTiming, null),
            new SPDFieldDefinition(20, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumCycleTime, null),
            new SPDFieldDefinition(22, 2, HardwareTextKey.Timings, HardwareTextKey.MaximumCycleTime, null),
            new SPDFieldDefinition(24, 5, HardwareTextKey.Timings, HardwareTextKey.CASLatenciesSupported, null),
            new SPDFieldDefinition(30, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumCASLatencyTime, null),
            new SPDFieldDefinition(32, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRASToCASDelayTime, null),
            new SPDFieldDefinition(34, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRowPrechargeDelayTime, null),
            new SPDFieldDefinition(36, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumActiveToPrechargeDelayTime, null),
            new SPDFieldDefinition(38, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumActiveToActiveRefreshDelayTime, null),
            new SPDFieldDefinition(40, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumWriteRecoveryTime, null),
            new SPDFieldDefinition(42, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRefreshRecoveryDelayTime1, null),
            new SPDFieldDefinition(44, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRefreshRecoveryDelayTime2, null),
            new SPDFieldDefinition(46, 2, HardwareTextKey.Timings, HardwareTextKey.SameBankRefreshRecoveryTime, null),
            new SPDFieldDefinition(48, 2, HardwareTextKey.Timings, HardwareTextKey.NormalRefreshRecoveryTime3DSDifferentLogicalRank, null),
            new SPDFieldDefinition(50, 2, HardwareTextKey.Timings, HardwareTextKey.FineGranularityRefreshRecoveryTime3DSDifferentLogicalRank, null),
            new SPDFieldDefinition(52, 2, HardwareTextKey.Timings, HardwareTextKey.SameBankRefreshRecoveryTime3DSDifferentLogicalRank, null),
            new SPDFieldDefinition(54, 5, HardwareTextKey.Timings, MemoryTextKey.RefreshManagementAndAdaptiveRefreshManagement, null),
            new SPDFieldDefinition(60, 26, HardwareTextKey.Timings, MemoryTextKey.SecondaryTimingParameters, null),
            new SPDFieldDefinition(192, 1, HardwareTextKey.Module, MemoryTextKey.SPDRevisionForStandardModuleParameters, value => SPDDecoderUtilities.DecodeRevision(value[0])),
            new SPDFieldDefinition(193, 47, HardwareTextKey.Module, MemoryTextKey.CommonModuleParameters, null),
            new SPDFieldDefinition(240, 208, HardwareTextKey.Module, MemoryTextKey.StandardModuleParameters, null),
            new SPDFieldDefinition(510, 2, MemoryTextKey.CategoryBase, MemoryTextKey.CRCForSPDBytes0To509, null),
            new SPDFieldDefinition(512, 2, HardwareTextKey.Manufacturing, MemoryTextKey.ModuleManufacturerID, value => SPDDecoderUtilities.DecodeManufacturerID(value, 0)),
            new SPDFieldDefinition(514, 1, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleManufacturingLocation, null),
            new SPDFieldDefinition(515, 2, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleManufacturingDate, value => SPDDecoderUtilities.DecodeManufacturingDate(value, 0)),
            new SPDFieldDefinition(517, 4, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleSerialNumber, value => SPDDecoderUtilities.DecodeSerialNumber(value, 0, 4)),
            new SPDFieldDefinition(521, 30, HardwareTextKey.Manufacturing, HardwareTextKey.ModulePartNumber, value => StringUtilities.DecodeASCII(value, 0, value.Length)),
            new SPDFieldDefinition(551, 1, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleRevisionCode, null),
            new SPDFieldDefinition(552, 2, HardwareTextKey.Manufacturing, MemoryTextKey.DRAMManufacturerID, value => SPDDecoderUtilities.DecodeManufacturerID(value, 0)),
            new SPDFieldDefinition(554, 1, HardwareTextKey.Manufacturing, HardwareTextKey.DRAMStepping, null)
        };

    #endregion
}
