/*
 * Turns a DDR3 SPD dump of at least 256 bytes into a MemoryStaticData record. Decode checks the
 * buffer and has SPDFieldReader build the labelled raw fields from the s_fields table. It then
 * fills the typed properties from fixed offsets, calling DecodeCapacityGB, DecodeTimings and
 * DecodeModuleType. DecodeTimings works out two timebases first and hands them to CalculateTiming
 * for every value that carries a signed fine correction. The checksum is compared last, once the
 * record is built, and no helper keeps state between calls.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Core.Converters;
using CyvoMex.Core.Converters.Enums;
using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Localization;
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Decoding;

/// <summary>
/// Decodes vendor-neutral DDR3 Serial Presence Detect (SPD) bytes.
/// </summary>
/// <remarks>
/// This decoder extracts objective static data from a cleanly read DDR3 SPD dump. It describes the memory module,
/// SDRAM geometry, module-unit configuration, thermal and refresh options, SPD revision data and module identity fields.
/// </remarks>
public static class DDR3SPDDecoder
{
    /// <summary>
    /// Gets the complete DDR3 SPD length in bytes.
    /// </summary>
    public const int SPDLength = 256;

    /// <summary>
    /// Each entry gives a start offset, a byte length, a category key, a label key and an optional
    /// formatter. The formatters index their argument from 0, so they work on the field's own
    /// bytes, not the whole dump. Multi-byte spans such as 14-15 (CAS bitmap) and 34-38 (fine
    /// offsets) are listed once at full width.
    /// </summary>
    private static readonly SPDFieldDefinition[] s_fields =
    {
        new(0, 1, MemoryTextKey.CategoryBase, MemoryTextKey.NumberOfSPDBytesWrittenDeviceSizeAndCRCCoverage),
        new(1, 1, MemoryTextKey.CategoryBase, HardwareTextKey.SPDRevision, value => SPDDecoderUtilities.DecodeRevision(value[0])),
        new(2, 1, MemoryTextKey.CategoryBase, MemoryTextKey.DRAMDeviceType, value => SPDDecoderUtilities.DecodeSPDMemoryType(value[0])),
        new(3, 1, MemoryTextKey.CategoryBase, HardwareTextKey.ModuleType, value => DecodeModuleType(value[0])),
        new(4, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMDensityAndBanks),
        new(5, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMAddressing),
        new(6, 1, MemoryTextKey.CategoryBase, MemoryTextKey.ModuleNominalVoltage),
        new(7, 1, MemoryTextKey.CategoryBase, HardwareTextKey.ModuleOrganization),
        new(8, 1, MemoryTextKey.CategoryBase, HardwareTextKey.ModuleMemoryBusWidth),
        new(9, 1, HardwareTextKey.Timings, MemoryTextKey.FineTimebaseDividendDivisor),
        new(10, 1, HardwareTextKey.Timings, MemoryTextKey.MediumTimebaseDividend),
        new(11, 1, HardwareTextKey.Timings, MemoryTextKey.MediumTimebaseDivisor),
        new(12, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumCycleTime),
        new(14, 2, HardwareTextKey.Timings, HardwareTextKey.CASLatenciesSupported),
        new(16, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumCASLatencyTime),
        new(17, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumWriteRecoveryTime),
        new(18, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumRASToCASDelayTime),
        new(19, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumActivateToActivateDelayTime),
        new(20, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumRowPrechargeDelayTime),
        new(21, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumActiveToPrechargeDelayTime),
        new(23, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumActiveToActiveRefreshDelayTime),
        new(24, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumRefreshRecoveryDelayTime),
        new(26, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumWriteToReadTime),
        new(27, 1, HardwareTextKey.Timings, HardwareTextKey.MinimumReadToPrechargeTime),
        new(28, 2, HardwareTextKey.Timings, HardwareTextKey.MinimumFourActivateWindowTime),
        new(30, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMOptionalFeatures),
        new(31, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMThermalAndRefreshOptions),
        new(32, 1, MemoryTextKey.CategoryBase, MemoryTextKey.ModuleThermalSensor),
        new(33, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMDeviceType),
        new(34, 5, HardwareTextKey.Timings, MemoryTextKey.FineTimingOffsets),
        new(41, 1, MemoryTextKey.CategoryBase, MemoryTextKey.SDRAMMaximumActivateCount),
        new(60, 57, HardwareTextKey.Module, MemoryTextKey.ModuleTypeSpecificSection),
        new(117, 2, HardwareTextKey.ModuleManufacturer, MemoryTextKey.ModuleManufacturerID, value => SPDDecoderUtilities.DecodeManufacturerID(value, 0)),
        new(119, 1, HardwareTextKey.ModuleManufacturer, HardwareTextKey.ModuleManufacturingLocation),
        new(120, 2, HardwareTextKey.ModuleManufacturer, HardwareTextKey.ModuleManufacturingDate, value => SPDDecoderUtilities.DecodeManufacturingDate(value, 0)),
        new(122, 4, HardwareTextKey.ModuleManufacturer, HardwareTextKey.ModuleSerialNumber, value => SPDDecoderUtilities.DecodeSerialNumber(value, 0, 4)),
        new(126, 2, MemoryTextKey.CategoryBase, MemoryTextKey.CRC),
        new(128, 18, HardwareTextKey.ModuleManufacturer, HardwareTextKey.ModulePartNumber, value => StringUtilities.DecodeASCII(value, 0, value.Length)),
        new(146, 1, HardwareTextKey.ModuleManufacturer, HardwareTextKey.ModuleRevisionCode),
        new(148, 2, HardwareTextKey.ModuleManufacturer, MemoryTextKey.DRAMManufacturerID, value => SPDDecoderUtilities.DecodeManufacturerID(value, 0)),
    };

    /// <summary>
    /// Decodes a complete DDR3 SPD dump.
    /// </summary>
    /// <param name="SPD">The DDR3 SPD bytes.</param>
    /// <returns>The decoded memory static data.</returns>
    public static MemoryStaticData Decode(byte[] SPD)
    {
        if (SPD is null)
        {
            throw new ArgumentNullException(nameof(SPD));
        }

        // Longer buffers are accepted; this method and its helpers read only offsets below 256.
        if (SPD.Length < SPDLength)
        {
            throw new ArgumentException("A complete DDR3 SPD dump must contain 256 bytes.", nameof(SPD));
        }

        // The raw field list is built independently of the typed properties below, so a change to
        // one side does not update the other.
        IReadOnlyList<MemorySPDField> result = SPDFieldReader.Read(SPD, s_fields);
        // The module maker's ID sits at 117-118 and the DRAM maker's at 148-149; if a name lookup
        // comes back blank or whitespace, the ID string stands in as the name below.
        string moduleManufacturerId = SPDDecoderUtilities.DecodeManufacturerID(SPD, 117);
        string moduleManufacturer = SPDDecoderUtilities.DecodeManufacturerName(SPD, 117);
        string DRAMManufacturerId = SPDDecoderUtilities.DecodeManufacturerID(SPD, 148);
        string DRAMManufacturer = SPDDecoderUtilities.DecodeManufacturerName(SPD, 148);
        // Byte 6 alone decides which supported voltages are reported.
        IReadOnlyList<MemoryVoltageData> voltages = MemoryVoltageDecoder.DecodeDDR3ModuleVoltages(SPD[6]);

        // HasThermalSensor is bit 7 of byte 32, so 0x80 gives true and 0x7F gives false.
        MemoryStaticData staticData = new()
        {
            MemoryType = MemoryType.DDR3,
            SPDLength = SPDLength,
            SPDMemoryTypeCode = SPD[2],
            SPDRevision = SPDDecoderUtilities.DecodeRevision(SPD[1]),
            ModuleType = DecodeModuleType(SPD[3]),
            SDRAMDensityAndBanks = StringUtilities.FormatHex(SPD[4]),
            SDRAMAddressing = StringUtilities.FormatHex(SPD[5]),
            Voltages = voltages,
            ModuleOrganization = StringUtilities.FormatHex(SPD[7]),
            ModuleMemoryBusWidth = StringUtilities.FormatHex(SPD[8]),
            CapacityGB = DecodeCapacityGB(SPD),
            HasThermalSensor = (SPD[32] & 0x80) != 0,
            ModuleManufacturerID = moduleManufacturerId,
            ModuleManufacturer = string.IsNullOrWhiteSpace(moduleManufacturer) ? moduleManufacturerId : moduleManufacturer,
            ModuleManufacturingLocation = StringUtilities.FormatHex(SPD[119]),
            ModuleManufacturingDate = SPDDecoderUtilities.DecodeManufacturingDate(SPD, 120),
            ModuleSerialNumber = SPDDecoderUtilities.DecodeSerialNumber(SPD, 122, 4),
            ModulePartNumber = StringUtilities.DecodeASCII(SPD, 128, 18),
            ModuleRevisionCode = StringUtilities.FormatHex(SPD[146]),
            DRAMManufacturerID = DRAMManufacturerId,
            DRAMManufacturer = string.IsNullOrWhiteSpace(DRAMManufacturer) ? DRAMManufacturerId : DRAMManufacturer,
            SDRAMTimings = DecodeTimings(SPD),
            SPDFields = result,
            ExtensionProfiles = MemoryExtensionProfileDecoder.Decode(SPD),
        };

        // The stored checksum is little-endian at 126-127, so the bytes 0x34 0x12 read as 0x1234.
        ushort storedCRC = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, 126);
        // Bit 7 of byte 0 picks the checked span. When it is set, bytes 0-116 are covered; when it
        // is clear, bytes 0-125 are. For example, byte 0 = 0x92 gives 117.
        int coverage = (SPD[0] & 0x80) != 0 ? 117 : 126;
        ushort calculatedCRC = SPDDecoderUtilities.CalculateCRC16(SPD, 0, coverage);
        // The text keeps both values in hex, so a mismatch can be inspected; BaseCRCValid is true
        // only on an exact match.
        staticData.BaseCRC = $"stored={StringUtilities.FormatHex(storedCRC)}, calculated={StringUtilities.FormatHex(calculatedCRC)}";
        staticData.BaseCRCValid = storedCRC == calculatedCRC;
        return staticData;
    }

    /// <summary>
    /// Multiplies per-device size by devices per rank and by rank count, giving GiB, or null when a
    /// code is out of range.
    /// </summary>
    internal static double? DecodeCapacityGB(byte[] SPD)
    {
        // Byte 4's low nibble and byte 8's low three bits are size codes; byte 7 holds two
        // three-bit codes, bits 0-2 and bits 3-5.
        int addressingCode = SPD[4] & 0x0F;
        int busWidthCode = SPD[7] & 0x07;
        int rankCode = (SPD[7] >> 3) & 0x07;
        int widthCode = SPD[8] & 0x07;

        // Codes past these limits return null instead of a size. The rank code is not
        // range-checked, so any value yields 1 to 8 ranks.
        if (addressingCode > 6 || busWidthCode > 3 || widthCode > 3)
        {
            return null;
        }

        // Codes 0-6 give 256 up to 16384; the division by 8 below turns this into MiB per device.
        int denseBytes = SPDLength << addressingCode;
        int primaryBusWidth = 4 << busWidthCode;
        int deviceWidth = 8 << widthCode;
        int rankCount = rankCode + 1;
        // Worked example: byte 4 = 0x03 gives 2048, and 2048 / 8 = 256. Byte 7 = 0x09 gives
        // primaryBusWidth 8 and 2 ranks. Byte 8 = 0x03 gives deviceWidth 64. The total is 256 × 8
        // × 2 = 4096 MiB.
        double capacityBytes = denseBytes / 8d * (deviceWidth / (double)primaryBusWidth) * rankCount;
        // The MiB total is converted to GiB, so 4096 MiB becomes 4.
        return decimal.ToDouble(DataUnitConverter.ToGibiByte((decimal)capacityBytes, DataUnit.MebiByte));
    }

    /// <summary>
    /// Derives both timebases, then turns each SPD timing field into nanoseconds.
    /// </summary>
    internal static MemoryTimingData DecodeTimings(byte[] SPD)
    {
        MemoryTimingData timings = new();
        byte timebaseByte = SPD[9];
        byte mediumTimebaseDividend = (byte)(timebaseByte >> 4);
        byte mediumTimebaseDivisor = (byte)(timebaseByte & 0x0F);
        byte fineTimebaseDividend = SPD[10];
        byte fineTimebaseDivisor = SPD[11];

        // A zero divisor returns an untouched timing record rather than dividing by zero.
        if (mediumTimebaseDivisor == 0 || fineTimebaseDivisor == 0)
        {
            return timings;
        }

        // Byte 9's high nibble over its low nibble, divided by 1000, gives fineTimebase; byte 9 =
        // 0x11 gives 0.001 ns.
        decimal fineTimebase = mediumTimebaseDividend / (decimal)mediumTimebaseDivisor / 1000m;
        // Byte 10 over byte 11 gives mediumTimebase; 1 and 8 give 0.125 ns.
        decimal mediumTimebase = fineTimebaseDividend / (decimal)fineTimebaseDivisor;

        timings.FineTimeBaseNanoseconds = fineTimebase;
        timings.MediumTimeBaseNanoseconds = mediumTimebase;
        // With byte 12 = 10, byte 34 = 0 and a 0.125 ns medium timebase, the minimum cycle time is
        // 1.25 ns.
        timings.MinimumCycleTimeNanoseconds = CalculateTiming(SPD[12], SPD[34], mediumTimebase, fineTimebase);
        timings.CASLatenciesSupported = DecodeCASLatencies(SPD);
        timings.MinimumCASLatencyTimeNanoseconds = CalculateTiming(SPD[16], SPD[35], mediumTimebase, fineTimebase);
        // Write recovery, activate-to-activate, write-to-read and read-to-precharge use the medium
        // timebase only, with no fine correction.
        timings.MinimumWriteRecoveryTimeNanoseconds = SPD[17] * mediumTimebase;
        timings.MinimumRASToCASDelayTimeNanoseconds = CalculateTiming(SPD[18], SPD[36], mediumTimebase, fineTimebase);
        timings.MinimumActivateToActivateDelayTimeNanoseconds = SPD[19] * mediumTimebase;
        timings.MinimumRowPrechargeDelayTimeNanoseconds = CalculateTiming(SPD[20], SPD[37], mediumTimebase, fineTimebase);
        // Byte 21's low nibble supplies bits 8-11 above byte 22, giving a 12-bit count.
        timings.MinimumActiveToPrechargeDelayTimeNanoseconds = ((SPD[21] & 0x0F) << 8 | SPD[22]) * mediumTimebase;

        // Byte 21's high nibble becomes bits 8-11 above byte 23. For example, byte 21 = 0x11 and
        // byte 23 = 44 give 256 + 44 = 300, which is 37.5 ns at 0.125 ns. Byte 38 then adds a
        // signed fine correction.
        decimal trcMedium = ((SPD[21] & 0xF0) << 4 | SPD[23]) * mediumTimebase;
        decimal trcFineOffset = unchecked((sbyte)SPD[38]) * fineTimebase;
        timings.MinimumActiveToActiveRefreshDelayTimeNanoseconds = trcMedium + trcFineOffset;
        // A 16-bit count with byte 25 as the high byte and byte 24 as the low byte.
        timings.MinimumRefreshRecoveryDelayTimeNanoseconds = (SPD[25] << 8 | SPD[24]) * mediumTimebase;
        timings.MinimumWriteToReadTimeNanoseconds = SPD[26] * mediumTimebase;
        timings.MinimumReadToPrechargeTimeNanoseconds = SPD[27] * mediumTimebase;
        // Same 12-bit layout as tRAS: byte 28's low nibble above byte 29.
        timings.MinimumFourActivateWindowTimeNanoseconds = ((SPD[28] & 0x0F) << 8 | SPD[29]) * mediumTimebase;
        return timings;
    }

    /// <summary>
    /// The fine byte is read as signed, so 0xF6 counts as -10. That yields 1.25 ns - 0.01 ns = 1.24
    /// ns with the timebases above.
    /// </summary>
    internal static decimal CalculateTiming(byte mediumTimeBaseValue, byte fineTimeBaseValue, decimal mediumTimeBaseNanoseconds, decimal fineTimeBaseNanoseconds)
        => mediumTimeBaseValue * mediumTimeBaseNanoseconds + unchecked((sbyte)fineTimeBaseValue) * fineTimeBaseNanoseconds;

    internal static IReadOnlyList<int> DecodeCASLatencies(byte[] SPD)
    {
        // Byte 14 is the low half and byte 15 the high half of the latency bitmap.
        ushort bitmap = (ushort)(SPD[15] << 8 | SPD[14]);
        List<int> casLatencies = new();

        // Bit 15 is never examined, so the reported latencies run from CL4 to CL18.
        for (int bit = 0; bit <= 14; bit++)
        {
            if ((bitmap & (1 << bit)) != 0)
            {
                // Bit n means CL 4+n; byte 14 = 0xFE with byte 15 = 0 gives CL5 to CL11. An
                // all-zero bitmap gives an empty list.
                casLatencies.Add(4 + bit);
            }
        }

        return casLatencies;
    }

    /// <summary>
    /// Only the low nibble selects the name, so 0x2B still reads as LRDIMM. Unlisted codes fall
    /// back to the hex of the whole byte, upper nibble included.
    /// </summary>
    internal static string DecodeModuleType(byte value) => (value & 0x0F) switch
    {
        0x01 => "RDIMM",
        0x02 => "UDIMM",
        0x03 => "SO-DIMM",
        0x04 => "Micro-DIMM",
        0x05 => "Mini-RDIMM",
        0x06 => "Mini-UDIMM",
        0x08 => "72b-SO-UDIMM",
        0x09 => "72b-SO-RDIMM",
        0x0B => "LRDIMM",
        _ => StringUtilities.FormatHex(value),
    };
}
