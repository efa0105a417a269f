/*
 * Decode checks the dump, then reads fixed byte offsets. It takes identity and layout from the
 * first bytes, timings through DecodeTimings and DecodeCASLatencies, capacity through
 * DecodeCapacityGB, and maker data from bytes 320 to 351. It also hands the Fields table to
 * SPDFieldReader to build the labelled list. The small Get and Decode helpers turn raw bit fields
 * into counts, sizes and names. The only shared state is two read-only static tables: Fields and
 * DensityCodesBySize.
 */
using CyvoMex.Core;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Localization;
using CyvoMex.Hardware.Memory.Models;
using System; using System.Collections.Generic; using System.Linq; using System.Text;
using System.Threading.Tasks; using CyvoMex.Hardware.Localization;
using CyvoMex.Core.Utilities;
using BitOperations = CyvoMex.Core.BitOperations;

namespace CyvoMex.Hardware.Memory.Decoding;
public static class DDR4SPDDecoder
{
    /// <summary>
    /// Minimum dump size. Decode rejects shorter arrays, and it records this value as the result's
    /// SPD length even when a longer array is passed.
    /// </summary>
    public const int SPDLength = 512;

    /// <summary>
    /// Throws ArgumentNullException for null and ArgumentException for fewer than 512 bytes. Bytes
    /// past 511 are never read by the indexes in this file.
    /// </summary>
    public static MemoryStaticData Decode(byte[] SPD)
    {
        if (SPD == null)
        {
            throw new ArgumentNullException(nameof(SPD));
        }

        // This check guards every fixed index below, the highest being 351.
        if (SPD.Length < SPDLength)
        {
            throw new ArgumentException("A complete DDR4 SPD dump must contain 512 bytes.", nameof(SPD));
        }

        // The module maker's ID is at 320–321 and the DRAM maker's at 350–351. Each is decoded
        // both as an ID string and as a name, so the name can fall back to the ID.
        string moduleManufacturerID = SPDDecoderUtilities.DecodeManufacturerID(SPD, 320);
        string moduleManufacturer = SPDDecoderUtilities.DecodeManufacturerName(SPD, 320);
        string dramManufacturerID = SPDDecoderUtilities.DecodeManufacturerID(SPD, 350);
        string dramManufacturer = SPDDecoderUtilities.DecodeManufacturerName(SPD, 350);
        // Voltages depend only on byte 11.
        IReadOnlyList<MemoryVoltageData> voltages = MemoryVoltageDecoder.DecodeDDR4ModuleVoltages(SPD[11]);

        // Bytes 4, 5, 12 and 13 are kept as raw hex strings. The thermal sensor flag is bit 7 of
        // byte 14.
        MemoryStaticData memoryInformation = new()
        {
            MemoryType = MemoryType.DDR4,
            SPDLength = SPDLength,
            SPDMemoryTypeCode = SPD[2],
            SPDRevision = SPDDecoderUtilities.DecodeRevision(SPD[1]),
            ModuleType = DecodeModuleType(SPD[3]),
            SDRAMDensityAndBanks = StringUtilities.FormatHex(SPD[4]),
            SDRAMAddressing = StringUtilities.FormatHex(SPD[5]),
            Voltages = voltages,
            ModuleOrganization = StringUtilities.FormatHex(SPD[12]),
            ModuleMemoryBusWidth = StringUtilities.FormatHex(SPD[13]),
            CapacityGB = DecodeCapacityGB(SPD),
            HasThermalSensor = (SPD[14] & 0x80) != 0,
            ModuleManufacturerID = moduleManufacturerID
        };
        // When the name lookup gives null, empty or whitespace, the ID string is used instead.
        memoryInformation.ModuleManufacturer = string.IsNullOrWhiteSpace(moduleManufacturer) ? moduleManufacturerID : moduleManufacturer;
        memoryInformation.ModuleManufacturingLocation = StringUtilities.FormatHex(SPD[322]);
        memoryInformation.ModuleManufacturingDate = SPDDecoderUtilities.DecodeManufacturingDate(SPD, 323);
        // The serial number is the 4 bytes at 325–328, and the part number is 20 ASCII bytes at
        // 329–348.
        memoryInformation.ModuleSerialNumber = SPDDecoderUtilities.DecodeSerialNumber(SPD, 325, 4);
        memoryInformation.ModulePartNumber = StringUtilities.DecodeASCII(SPD, 329, 20);
        memoryInformation.ModuleRevisionCode = StringUtilities.FormatHex(SPD[349]);
        memoryInformation.DRAMManufacturerID = dramManufacturerID;
        memoryInformation.DRAMManufacturer = string.IsNullOrWhiteSpace(dramManufacturer) ? dramManufacturerID : dramManufacturer;
        memoryInformation.SDRAMTimings = DecodeTimings(SPD);
        // Only the byte ranges listed in Fields are handed to the reader for labelled entries.
        memoryInformation.SPDFields = SPDFieldReader.Read(SPD, Fields);
        memoryInformation.ExtensionProfiles = MemoryExtensionProfileDecoder.Decode(SPD);

        // The CRC covers bytes 0–125 and is stored at 126–127, low byte first. BaseCRC keeps both
        // values as text so a mismatch can be inspected, and BaseCRCValid is true only on exact
        // equality.
        ushort storedCRC = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 126);
        ushort calculatedCRC = SPDDecoderUtilities.CalculateCRC16(SPD, 0, 126);
        memoryInformation.BaseCRC = $"stored={StringUtilities.FormatHex(storedCRC)}, calculated={StringUtilities.FormatHex(calculatedCRC)}";
        memoryInformation.BaseCRCValid = storedCRC == calculatedCRC;

        return memoryInformation;
    }

    /// <summary>
    /// Returns the module size, or null when any decoded field is out of range or inconsistent, so
    /// callers must read null as unknown rather than zero.
    /// </summary>
    internal static double? DecodeCapacityGB(byte[] SPD)
    {
        // The density code from byte 4 picks the per-die size. A code with no case in
        // GetCapacityPerDieGB yields 0, which returns null just below.
        byte sdramDensity = BitOperations.BitHandler.GetBits<byte>(SPD[4], 0, 3);
        int primaryPackage = SPD[6];
        int secondaryPackage = SPD[10];
        int moduleOrganization = SPD[12];
        int primaryDeviceWidth = BitOperations.BitHandler.GetBits(moduleOrganization, 0, 2);
        byte primaryBusWidth = BitOperations.BitHandler.GetBits<byte>(SPD[13], 0, 2);
        double primaryDieCapacity = GetCapacityPerDieGB(sdramDensity);
        if (primaryDieCapacity == 0 || primaryBusWidth > 3 || primaryDeviceWidth > 3)
        {
            return null;
        }

        // Bus width codes 0–3 give 8, 16, 32 or 64 bits, and device width codes 0–3 give 4, 8, 16
        // or 32 bits per chip. A chip wider than the bus makes the layout impossible and returns
        // null.
        int primaryModuleWidth = 8 << primaryBusWidth;
        int primaryChipWidth = 4 << primaryDeviceWidth;
        if (primaryChipWidth > primaryModuleWidth)
        {
            return null;
        }

        // Example: a 64-bit bus with 8-bit chips gives 64 / 8 = 8 chips.
        int primaryChips = primaryModuleWidth / primaryChipWidth;
        int ranks = GetRanks(BitOperations.BitHandler.GetBits(moduleOrganization, 3, 5));
        int primaryDies = GetDies(BitOperations.BitHandler.GetBits(primaryPackage, 4, 6));
        // The flag is set only when the two low bits of byte 6 equal binary 10. With it set, each
        // die multiplies the package count in the single-layout case.
        bool hasSymmetricalPrimaryRanks = (primaryPackage & 0b11) == 0b10;

        // Bit 6 of byte 12 clear means one layout for all ranks. Example: density code 4 (4.0), 8
        // chips, 2 ranks, flag clear gives 4.0 / 8 * 8 * 2 = 8.0.
        if ((moduleOrganization & 0b1000000) == 0)
        {
            int chipPackages = ranks * (hasSymmetricalPrimaryRanks ? primaryDies : 1);
            return primaryDieCapacity / 8.0 * primaryChips * chipPackages;
        }

        // Otherwise byte 10 describes a second die set. Its density is given as a number of size
        // steps below the primary density, counted along DensityCodesBySize.
        int secondaryDies = GetDies(BitOperations.BitHandler.GetBits(secondaryPackage, 4, 6));
        bool hasSymmetricalSecondaryRanks = (secondaryPackage & 0b11) == 0b10;
        int secondaryDensity = BitOperations.BitHandler.GetBits(secondaryPackage, 2, 3);
        // IndexOf always finds the code here, because codes absent from the table already returned
        // null. Example: primary code 5 sits at index 5, and a step of 1 gives index 4, which is
        // code 4 (4.0).
        int secondaryDensityIndex = Array.IndexOf(DensityCodesBySize, sdramDensity) - secondaryDensity;

        // Returns null for a step value of 3, for a step below the smallest size, for flags that
        // differ between bytes 6 and 10, or for a rank count that fails to match. The expected
        // count is 2 when the flag is set, otherwise the primary plus secondary die count.
        if (secondaryDensity == 0b11 || secondaryDensityIndex < 0 || hasSymmetricalPrimaryRanks != hasSymmetricalSecondaryRanks || ranks != (hasSymmetricalPrimaryRanks ? 2 : primaryDies + secondaryDies))
        {
            return null;
        }

        double secondaryDieCapacity = GetCapacityPerDieGB(DensityCodesBySize[secondaryDensityIndex]);

        // Each die set is counted once here, with no rank multiplier. Example: 8.0 × 1 die plus
        // 4.0 × 1 die with 8 chips gives (8 + 4) / 8 * 8 = 12.0.
        return ((primaryDieCapacity * primaryDies) + (secondaryDieCapacity * secondaryDies)) / 8.0 * primaryChips;
    }

    /// <summary>
    /// Most timings are a count of 0.125 ns units plus a signed correction in 0.001 ns units, and
    /// decimal keeps both steps exact. Example: byte 18 = 10 with byte 125 = 0xCE (−50 as sbyte)
    /// gives 1.25 − 0.050 = 1.200 ns.
    /// </summary>
    internal static MemoryTimingData DecodeTimings(byte[] SPD)
    {
        // Fine corrections run backwards from byte 125 (minimum cycle) down to 117 (CAS-to-CAS).
        // Byte 27's low nibble tops the 12-bit active-to-precharge value with byte 28, and its
        // high nibble tops active-to-active with byte 29. Refresh recovery uses the
        // higher-numbered byte as the high byte. Example: byte 27 = 0x11 with byte 28 = 0 gives
        // 256 × 0.125 = 32 ns.
        return new MemoryTimingData
        {
            MediumTimeBaseNanoseconds = 0.125M,
            FineTimeBaseNanoseconds = 0.001M,
            MinimumCycleTimeNanoseconds = (SPD[18] * 0.125M) + ((sbyte)SPD[125] * 0.001M),
            MaximumCycleTimeNanoseconds = (SPD[19] * 0.125M) + ((sbyte)SPD[124] * 0.001M),
            CASLatenciesSupported = DecodeCASLatencies(SPD),
            MinimumCASLatencyTimeNanoseconds = (SPD[24] * 0.125M) + ((sbyte)SPD[123] * 0.001M),
            MinimumRASToCASDelayTimeNanoseconds = (SPD[25] * 0.125M) + ((sbyte)SPD[122] * 0.001M),
            MinimumRowPrechargeDelayTimeNanoseconds = (SPD[26] * 0.125M) + ((sbyte)SPD[121] * 0.001M),
            MinimumActiveToPrechargeDelayTimeNanoseconds = (((SPD[27] & 0x0F) << 8) | SPD[28]) * 0.125M,
            MinimumActiveToActiveRefreshDelayTimeNanoseconds = (((SPD[27] & 0xF0) << 4) | SPD[29]) * 0.125M + ((sbyte)SPD[120] * 0.001M),
            MinimumRefreshRecoveryDelayTime1Nanoseconds = ((SPD[31] << 8) | SPD[30]) * 0.125M,
            MinimumRefreshRecoveryDelayTime2Nanoseconds = ((SPD[33] << 8) | SPD[32]) * 0.125M,
            MinimumRefreshRecoveryDelayTime4Nanoseconds = ((SPD[35] << 8) | SPD[34]) * 0.125M,
            MinimumFourActivateWindowTimeNanoseconds = (((SPD[36] & 0x0F) << 8) | SPD[37]) * 0.125M,
            MinimumActivateToActivateDelayDifferentBankGroupNanoseconds = (SPD[38] * 0.125M) + ((sbyte)SPD[119] * 0.001M),
            MinimumActivateToActivateDelaySameBankGroupNanoseconds = (SPD[39] * 0.125M) + ((sbyte)SPD[118] * 0.001M),
            MinimumCASToCASDelaySameBankGroupNanoseconds = (SPD[40] * 0.125M) + ((sbyte)SPD[117] * 0.001M),
            MinimumWriteRecoveryTimeNanoseconds = (((SPD[41] & 0x0F) << 8) | SPD[42]) * 0.125M,
            MinimumWriteToReadTimeDifferentBankGroupNanoseconds = (((SPD[43] & 0x0F) << 8) | SPD[44]) * 0.125M,
            MinimumWriteToReadTimeSameBankGroupNanoseconds = (((SPD[43] & 0xF0) << 4) | SPD[45]) * 0.125M
        };
    }

    /// <summary>
    /// Builds a 30-bit mask from bytes 20–23, with byte 20 lowest, where set bit n means latency
    /// base + n. Returns an empty list when no bit is set.
    /// </summary>
    internal static IReadOnlyList<int> DecodeCASLatencies(byte[] SPD)
    {
        uint supportedCASLatencies = 0;
        for (int offset = 0; offset < 4; offset++)
        {
            byte value = SPD[20 + offset];
            if (offset < 3)
            {
                supportedCASLatencies |= (uint)value << (offset * 8);
            }
            else
            {
                // Only the low six bits of byte 23 join the mask. This keeps bit 7, the range
                // selector, and bit 6 out of the latency list.
                supportedCASLatencies |= (uint)(value & 0x3F) << (offset * 8);
            }
        }

        // Bit 7 of byte 23 moves the range from 7–36 to 23–52. Example: byte 20 = 0x05 with bit 7
        // clear gives latencies 7 and 9.
        int baseCAS = (SPD[23] & 0x80) == 0 ? 7 : 23;
        List<int> values = new List<int>();
        for (int bit = 0; bit < 30; bit++)
        {
            if ((supportedCASLatencies & (1 << bit)) != 0)
            {
                values.Add(baseCAS + bit);
            }
        }

        return values;
    }

    /// <summary>
    /// The die field is stored minus one, so 0 means one die.
    /// </summary>
    internal static int GetDies(int rawValue)
    {
        return rawValue + 1;
    }

    /// <summary>
    /// Maps a density code to the per-die size that DecodeCapacityGB divides by 8. Codes 8 and 9
    /// give 12 and 24, and any other unlisted code returns 0, which the caller treats as invalid.
    /// </summary>
    internal static double GetCapacityPerDieGB(int rawValue)
    {
        switch (rawValue)
        {
            case 0:
                return 0.25;
            case 1:
                return 0.5;
            case 2:
                return 1.0;
            case 3:
                return 2.0;
            case 4:
                return 4.0;
            case 5:
                return 8.0;
            case 6:
                return 16.0;
            case 7:
                return 32.0;
            case 8:
                return 12.0;
            case 9:
                return 24.0;
            default:
                return 0.0;
        }
    }

    /// <summary>
    /// The rank field is stored minus one, so 0 means one rank.
    /// </summary>
    internal static int GetRanks(int rawValue)
    {
        return rawValue + 1;
    }

    /// <summary>
    /// Only the low nibble of byte 3 picks the name. Unlisted codes return the whole byte in hex,
    /// so the upper-nibble bits stay visible.
    /// </summary>
    internal static string DecodeModuleType(byte value)
    {
        switch (value & 0x0F)
        {
            case 1:
                return "RDIMM";
            case 2:
                return "UDIMM";
            case 3:
                return "SO-DIMM";
            case 4:
                return "LRDIMM";
            case 5:
                return "Mini-RDIMM";
            case 6:
                return "Mini-UDIMM";
            case 8:
                return "72b-SO-RDIMM";
            case 9:
                return "72b-SO-UDIMM";
            case 12:
                return "16b-SO-DIMM";
            case 13:
                return "32b-SO-DIMM";
            default:
                return StringUtilities.FormatHex(value);
        }
    }


    /// <summary>
    /// Each entry gives a start offset, byte length, category key and label key, plus an optional
    /// formatter. Formatters index from 0, so they receive only the field's own bytes, and the part
    /// number formatter decodes all 20.
    /// </summary>
    private static readonly SPDFieldDefinition[] Fields =
    {
        new SPDFieldDefinition(0, 1, MemoryTextKey.CategoryBase, MemoryTextKey.NumberOfSPDBytesUsedAndSPDDeviceSize),
        new(1, 1, MemoryTextKey.CategoryBase, HardwareTextKey.SPDRevision, value => SPDDecoderUtilities.DecodeRevision(value[0])),
        new(2, 1, MemoryTextKey.CategoryBase, MemoryTextKey.DRAMDeviceType, value => SPDDecoderUtilities.DecodeSPDMemoryType(value[0])),
        new(3, 1, MemoryTextKey.CategoryBase, HardwareTextKey.Type, value => DecodeModuleType(value[0])),
        new(4, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMDensityAndBanks),
        new(5, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMAddressing),
        new(6, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMPackageType),
        new(7, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMOptionalFeatures),
        new(8, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMThermalAndRefreshOptions),
        new(9, 1, MemoryTextKey.CategoryBase, MemoryTextKey.OtherSDRAMOptionalFeatures),
        new(10, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SecondarySDRAMPackageType),
        new(11, 1, MemoryTextKey.CategoryBase, MemoryTextKey.ModuleNominalVoltage),
        new(12, 1, MemoryTextKey.CategoryBase, HardwareTextKey.ModuleOrganization),
        new(13, 1, MemoryTextKey.CategoryBase, HardwareTextKey.ModuleMemoryBusWidth),
        new(14, 1, MemoryTextKey.CategoryBase, MemoryTextKey.ModuleThermalSensor),
        new(15, 1, MemoryTextKey.CategoryBase, MemoryTextKey.ExtendedModuleType),
        new(17, 1, HardwareTextKey.Timings, MemoryTextKey.Timebases),
        new(18, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumCycleTime),
        new(19, 1, HardwareTextKey.Timings, HardwareTextKey.MaximumCycleTime),
        new(20, 4, HardwareTextKey.Timings, HardwareTextKey.CASLatenciesSupported),
        new(24, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumCASLatencyTime),
        new(25, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumRASToCASDelayTime),
        new(26, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumRowPrechargeDelayTime),
        new(27, 3, HardwareTextKey.Timings, MemoryTextKey.TRASminAndTRCmin),
        new(30, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRefreshRecoveryDelayTime1),
        new(32, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRefreshRecoveryDelayTime2),
        new(34, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRefreshRecoveryDelayTime4),
        new(36, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumFourActivateWindowTime),
        new(38, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumActivateToActivateDelayDifferentBankGroup),
        new(39, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumActivateToActivateDelaySameBankGroup),
        new(40, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumCASToCASDelaySameBankGroup),
        new(60, 18, MemoryTextKey.CategoryConnector, MemoryTextKey.ConnectorToSDRAMBitMapping),
        new(117, 9, HardwareTextKey.Timings, MemoryTextKey.FineTimingOffsets),
        new(126, 2, MemoryTextKey.CategoryBase, MemoryTextKey.CRCForBaseConfigurationSection),
        new(128, 128, HardwareTextKey.Module, MemoryTextKey.BaseModuleTypeSection),
        new(256, 64, MemoryTextKey.CategoryExtended, MemoryTextKey.ExtendedFunctionParameterBlock),
        new(320, 2, HardwareTextKey.Manufacturing, MemoryTextKey.ModuleManufacturerID, value => SPDDecoderUtilities.DecodeManufacturerID(value, 0)),
        new(322, 1, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleManufacturingLocation),
        new(323, 2, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleManufacturingDate, value => SPDDecoderUtilities.DecodeManufacturingDate(value, 0)),
        new(325, 4, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleSerialNumber, value => SPDDecoderUtilities.DecodeSerialNumber(value, 0, 4)),
        new(329, 20, HardwareTextKey.Manufacturing, HardwareTextKey.ModulePartNumber, value => StringUtilities.DecodeASCII(value, 0, value.Length)),
        new(349, 1, HardwareTextKey.Manufacturing, HardwareTextKey.ModuleRevisionCode),
        new(350, 2, HardwareTextKey.Manufacturing, MemoryTextKey.DRAMManufacturerID, value => SPDDecoderUtilities.DecodeManufacturerID(value, 0))
    };

    /// <summary>
    /// Density codes ordered by the per-die size GetCapacityPerDieGB returns, from 0.25 up to 32.
    /// Subtracting a step count from an index therefore moves to a smaller size, and codes 8 and 9
    /// sit between the powers of two.
    /// </summary>
    private static readonly int[] DensityCodesBySize = { 0, 1, 2, 3, 4, 5, 8, 6, 9, 7 };
}
