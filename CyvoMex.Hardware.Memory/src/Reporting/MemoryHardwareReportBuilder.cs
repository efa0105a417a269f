/*
 * Renders a MemoryModuleSnapshot as an indented plain-text report with one "Name: value" line per
 * property. Build writes the header and the location block, then hands off to AppendSPDData.
 * AppendSPDData calls the section appenders in a set order and ends with a hex dump of the bytes
 * returned by DumpSPD. Every appender receives the same StringBuilder and an indentation level,
 * writes its own header line, and puts its entries one or two levels deeper. The Format helpers
 * print absent values as (null) and absent or empty lists as (empty), so a missing reading never
 * looks like zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reporting;

/// <summary>
/// Builds the plain-text report for a memory module snapshot.
/// </summary>
internal static class MemoryHardwareReportBuilder
{
    /// <summary>
    /// Total number of bytes written per diagnostic-dump row.
    /// </summary>
    private const int DumpRowWidth = 16;

    /// <summary>
    /// Builds the text report for a memory module snapshot.
    /// </summary>
    /// <param name="snapshot">
    /// Memory snapshot to report.
    /// </param>
    /// <returns>
    /// Fully rendered report text.
    /// </returns>
    public static string Build(MemoryModuleSnapshot snapshot)
    {
        // A null snapshot is rejected before any text is written, so callers never receive a
        // partial report. Location and StaticData are dereferenced later without checks, so both
        // must be present.
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // Build the string
        StringBuilder stringBuilder = new StringBuilder();

        // Header
        stringBuilder.AppendLine("Memory");

        // Location properties
        var Location = snapshot.Location;
        // The slot index is written with invariant digits, so the report text does not change with
        // the thread culture. The numeric values below are formatted the same way.
        stringBuilder.AppendLine(1, "SlotIndex: " + Location.SlotIndex.ToString(CultureInfo.InvariantCulture));

        // Report the SMBus controller index only when no access path is known.
        if (Location.AccessPath == null)
        {
            // Exactly one of two forms appears. When AccessPath is null, the module is placed by
            // controller index alone and SlotName is not written. When AccessPath is set, the slot
            // name and path replace the controller index.
            stringBuilder.AppendLine(1, "SMBusControllerIndex: " + Location.SMBusControllerIndex.ToString(CultureInfo.InvariantCulture));
        }
        else
        {
            // SlotName is concatenated as is, so a null name leaves the text after the colon empty
            // instead of printing a marker.
            stringBuilder.AppendLine(1, "SlotName: " + Location.SlotName);
            stringBuilder.AppendLine(1, "AccessPath: " + Location.AccessPath);
        }

        // X2 pads to at least two hex digits, so an address of 5 prints as 0x05.
        stringBuilder.AppendLine(1, "SPDAddress: 0x" + Location.SPDAddress.ToString("X2", CultureInfo.InvariantCulture));
        // PMIC locations belong to the location block, so they are written at the same level as
        // SPDAddress and before any SPD-derived data.
        AppendPMICLocations(stringBuilder, snapshot.Location.PMICLocations, indentationLevel: 1);

        // All remaining sections also use level 1, so they sit side by side under the Memory
        // header, with the dump last.
        AppendSPDData(stringBuilder, snapshot, 1);

        // Build it
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Appends the retained archival SPD bytes in a hex dump.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="SPD">
    /// Archival SPD bytes copied from the snapshot.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level for appended lines.
    /// </param>
    /// <returns>
    /// Renders the raw bytes as a dedicated diagnostic dump section instead of
    /// widening field value lines beyond their readable semantic content.
    /// </returns>
    internal static void AppendSPDDump(StringBuilder builder, byte[] SPD, int indentationLevel)
    {
        // The header is always written. An empty array produces this line and no rows. The array
        // must not be null, because its Length is read directly.
        builder.AppendLine(indentationLevel, "SPDDump");

        // Row offsets advance by DumpRowWidth. For example, a 20-byte array gives rows starting at
        // 0 and 16, printed as 0000 and 0010.
        for (int WholeSPDOffset = 0; WholeSPDOffset < SPD.Length; WholeSPDOffset += DumpRowWidth)
        {
            // Prefix the current row with its four-digit hexadecimal offset.
            builder.Append(' ', Math.Max(0, indentationLevel + 1) * 2);
            // X4 is a minimum width: offsets up to 0xFFFF fill exactly four digits, and larger
            // offsets grow wider rather than being cut. Rows are indented two spaces per level,
            // one level deeper than the SPDDump header, and a negative result is clamped to zero.
            builder.Append(WholeSPDOffset.ToString("X4", CultureInfo.InvariantCulture));
            builder.Append(':');

            // Append every retained byte in the current row. The final row may be
            // shorter than the normal width for non-normalized archives.
            int RowLength = Math.Min(DumpRowWidth, SPD.Length - WholeSPDOffset);

            // RowLength is the smaller of the row width and the bytes left. In the 20-byte example
            // the second row gets min(16, 4) = 4 bytes, so indexing never runs past the end of the
            // array.
            for (int RowOffset = 0; RowOffset < RowLength; RowOffset++)
            {
                builder.Append(' ');
                // Each byte is written as a space plus two uppercase hex digits. A full row
                // therefore reads as the offset, a colon and sixteen space-separated pairs.
                builder.Append(SPD[WholeSPDOffset + RowOffset].ToString("X2", CultureInfo.InvariantCulture));
            }

            // One line break is added after each row's bytes, so every row stays on a single
            // report line.
            builder.AppendLine();
        }
    }

    /// <summary>
    /// Appends the static SPD-derived data, the nested sections and the SPD dump of a snapshot.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="snapshot">
    /// Memory snapshot to format.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Keeps vendor/model, SPD type, thermal, and checksum detail on one
    /// visible report path.
    /// </returns>
    private static void AppendSPDData(StringBuilder builder, MemoryModuleSnapshot snapshot, int indentationLevel)
    {
        // Shortcut objects
        var StaticData = snapshot.StaticData;
        // VolatileData may be null. In that case AppendVolatileData writes a (null) block instead
        // of readings.
        var VolatileData = snapshot.VolatileData;
        // This top-level HasThermalSensor line comes from GetThermalCapability, not from
        // VolatileData. The volatile block prints its own HasThermalSensor separately, so the two
        // lines have different sources.
        bool? HasThermalSensor = snapshot.GetThermalCapability();

        // Append the static/SPD-derived identity and capability data
        builder.AppendLine(indentationLevel, "MemoryType: " + snapshot.MemoryType.ToString());
        // Text properties are concatenated directly, so a null value prints as nothing after the
        // colon. Nullable numbers and booleans instead print (null).
        builder.AppendLine(indentationLevel, "SPDRevision: " + StaticData.SPDRevision);
        builder.AppendLine(indentationLevel, "ModuleType: " + StaticData.ModuleType);
        builder.AppendLine(indentationLevel, "ModuleManufacturer: " + StaticData.ModuleManufacturer);
        builder.AppendLine(indentationLevel, "ModulePartNumber: " + StaticData.ModulePartNumber);
        builder.AppendLine(indentationLevel, "ModuleSerialNumber: " + StaticData.ModuleSerialNumber);
        builder.AppendLine(indentationLevel, "DRAMManufacturer: " + StaticData.DRAMManufacturer);
        // CapacityGB goes through FormatNullableNumber, so 16 prints as 16 and 0.5 as 0.5, never
        // with trailing zeros.
        builder.AppendLine(indentationLevel, "CapacityGB: " + FormatNullableNumber(StaticData.CapacityGB));
        builder.AppendLine(indentationLevel, "HasThermalSensor: " + FormatNullableBoolean(HasThermalSensor));

        // Append the base checksum and its validation state.
        builder.AppendLine(indentationLevel, "BaseCRC: " + StaticData.BaseCRC);
        // Validity goes through the nullable formatter, so a null validity prints (null) and stays
        // distinct from False.
        builder.AppendLine(indentationLevel, "BaseCRCValid: " + FormatNullableBoolean(StaticData.BaseCRCValid));

        // Append nested structures after base checksum state.
        AppendVoltages(builder, StaticData.Voltages, indentationLevel);
        // With the voltages call above, these calls set the section order: voltages, timings,
        // volatile readings, extension profiles, decoded fields. Each section writes its header
        // even when it has nothing to show, so every module's report has the same set of section
        // headers.
        AppendTimingData(builder, StaticData.SDRAMTimings, indentationLevel);
        AppendVolatileData(builder, VolatileData, indentationLevel);
        AppendExtensionProfiles(builder, StaticData.ExtensionProfiles, indentationLevel);
        // Decoded fields come just before the dump, so their hex offsets can be read against the
        // dump rows that follow.
        AppendSPDFields(builder, StaticData.SPDFields, indentationLevel);

        // SPD dump on bottom
        AppendSPDDump(builder, snapshot.DumpSPD(), indentationLevel);
    }

    /// <summary>
    /// Appends optional extension-profile metadata.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="profiles">
    /// Parsed extension-profile metadata.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Makes SPD extension metadata visible without treating profile presence as
    /// proof of a particular timing scalar.
    /// </returns>
    private static void AppendExtensionProfiles(StringBuilder builder, IReadOnlyList<MemoryExtensionProfile> profiles, int indentationLevel)
    {
        // The header is written before the emptiness check. A module without profiles still shows
        // the section with an (empty) line, and null and an empty list render the same way.
        builder.AppendLine(indentationLevel, "ExtensionProfiles");

        if (profiles == null || profiles.Count == 0)
        {
            builder.AppendLine(indentationLevel + 1, "(empty)");
            return;
        }

        // Each profile starts a "- Profile" item one level down, and its properties go two levels
        // down.
        foreach (var Item in profiles)
        {
            builder.AppendLine(indentationLevel + 1, "- Profile");
            builder.AppendLine(indentationLevel + 2, "ProfileKind: " + Item.ProfileKind.ToString());
            builder.AppendLine(indentationLevel + 2, "ProfileIndex: " + FormatNullableInteger(Item.ProfileIndex));
            // X3 pads the offset to at least three hex digits. For example, an offset of 384
            // prints as 0x180, which is dump row 0180 at column 0.
            builder.AppendLine(indentationLevel + 2, "Offset: 0x" + Item.Offset.ToString("X3", CultureInfo.InvariantCulture));
            builder.AppendLine(indentationLevel + 2, "Revision: " + Item.Revision);
            // HasASCIISignature is printed through ToString directly, without the (null) marker
            // used by the nullable members around it.
            builder.AppendLine(indentationLevel + 2, "HasASCIISignature: " + Item.HasASCIISignature.ToString());
            builder.AppendLine(indentationLevel + 2, "PMICCount: " + FormatNullableInteger(Item.PMICCount));
            builder.AppendLine(indentationLevel + 2, "PMICVoltageStepMillivolts: " + FormatNullableInteger(Item.PMICVoltageStepMillivolts));
            // Flag bytes go through FormatNullableByte, so an absent flag byte reads (null) and
            // cannot be confused with a byte whose bits are all clear.
            builder.AppendLine(indentationLevel + 2, "ProfileFlags: " + FormatNullableByte(Item.ProfileFlags));
            builder.AppendLine(indentationLevel + 2, "TimingFlags: " + FormatNullableByte(Item.TimingFlags));
            // The profile's own voltages reuse AppendVoltages at level +2. Their Voltages header
            // lines up with the profile properties, and the entries nest at +3 and +4.
            AppendVoltages(builder, Item.Voltages, indentationLevel + 2);
        }
    }

    /// <summary>
    /// Appends decoded SPD regions and extension-bearing regions.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="fields">
    /// Decoded SPD fields and extension-bearing byte ranges.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Exposes non-dump SPD parser coverage in reports so PMIC/extension regions
    /// are identifiable without hardcoding names in the UI layer.
    /// </returns>
    private static void AppendSPDFields(StringBuilder builder, IReadOnlyList<MemorySPDField> fields, int indentationLevel)
    {
        // As in the other list sections, the header is always written, and null or empty input
        // collapses to a single (empty) line.
        builder.AppendLine(indentationLevel, "SPDFields");

        if (fields == null || fields.Count == 0)
        {
            builder.AppendLine(indentationLevel + 1, "(empty)");
            return;
        }

        foreach (var Item in fields)
        {
            builder.AppendLine(indentationLevel + 1, "- Field");
            // Offset is three-digit hex, while Length is decimal. For example, a field at 0x1A5
            // with length 2 covers columns 5 and 6 of dump row 01A0.
            builder.AppendLine(indentationLevel + 2, "Offset: 0x" + Item.Offset.ToString("X3", CultureInfo.InvariantCulture));
            builder.AppendLine(indentationLevel + 2, "Length: " + Item.Length.ToString(CultureInfo.InvariantCulture));
            // The Invariant-prefixed members are printed here. Value and RawValue below are plain
            // concatenations, so a null there leaves the text after the colon empty.
            builder.AppendLine(indentationLevel + 2, "Category: " + Item.InvariantCategory);
            builder.AppendLine(indentationLevel + 2, "Name: " + Item.InvariantName);
            builder.AppendLine(indentationLevel + 2, "Value: " + Item.Value);
            builder.AppendLine(indentationLevel + 2, "RawValue: " + Item.RawValue);
        }
    } 
    
    /// <summary>
    /// Appends serial-presence-detect timing information.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="timings">
    /// Timing model to render.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Exposes SPD timebase and duration values in nanoseconds.
    /// </returns>
    private static void AppendTimingData(StringBuilder builder, MemoryTimingData timings, int indentationLevel)
    {
        builder.AppendLine(indentationLevel, "SDRAMTimings");

        // Unlike the list sections, a missing timing object prints (null) rather than (empty),
        // which separates a missing object from an empty list.
        if (timings == null)
        {
            builder.AppendLine(indentationLevel + 1, "(null)");
            return;
        }

        // Base times.
        builder.AppendLine(indentationLevel + 1, "MediumTimeBaseNanoseconds: " + FormatNullableDecimal(timings.MediumTimeBaseNanoseconds));
        builder.AppendLine(indentationLevel + 1, "FineTimeBaseNanoseconds: " + FormatNullableDecimal(timings.FineTimeBaseNanoseconds));
        // Every duration goes through FormatNullableDecimal. For example, 0.125 prints as 0.125
        // and 1.000 as 1, and digits past the tenth fractional place are rounded away.
        builder.AppendLine(indentationLevel + 1, "MinimumCycleTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumCycleTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MaximumCycleTimeNanoseconds: " + FormatNullableDecimal(timings.MaximumCycleTimeNanoseconds));

        // Common latency and recovery values.
        builder.AppendLine(indentationLevel + 1, "CASLatenciesSupported: " + FormatIntList(timings.CASLatenciesSupported));
        // The CAS latency list above keeps the order the model holds and is joined with commas;
        // null and empty both print (empty).
        builder.AppendLine(indentationLevel + 1, "MinimumCASLatencyTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumCASLatencyTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumWriteRecoveryTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumWriteRecoveryTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumRASToCASDelayTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumRASToCASDelayTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumActivateToActivateDelayTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumActivateToActivateDelayTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumRowPrechargeDelayTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumRowPrechargeDelayTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumActiveToPrechargeDelayTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumActiveToPrechargeDelayTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumActiveToActiveRefreshDelayTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumActiveToActiveRefreshDelayTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumRefreshRecoveryDelayTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumRefreshRecoveryDelayTimeNanoseconds));
        // The 1, 2 and 4 variants are separate nullable values, each on its own line, so one can
        // print (null) while its siblings show numbers.
        builder.AppendLine(indentationLevel + 1, "MinimumRefreshRecoveryDelayTime1Nanoseconds: " + FormatNullableDecimal(timings.MinimumRefreshRecoveryDelayTime1Nanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumRefreshRecoveryDelayTime2Nanoseconds: " + FormatNullableDecimal(timings.MinimumRefreshRecoveryDelayTime2Nanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumRefreshRecoveryDelayTime4Nanoseconds: " + FormatNullableDecimal(timings.MinimumRefreshRecoveryDelayTime4Nanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumWriteToReadTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumWriteToReadTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumReadToPrechargeTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumReadToPrechargeTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumFourActivateWindowTimeNanoseconds: " + FormatNullableDecimal(timings.MinimumFourActivateWindowTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumActivateToActivateDelayDifferentBankGroupNanoseconds: " + FormatNullableDecimal(timings.MinimumActivateToActivateDelayDifferentBankGroupNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumActivateToActivateDelaySameBankGroupNanoseconds: " + FormatNullableDecimal(timings.MinimumActivateToActivateDelaySameBankGroupNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumCASToCASDelaySameBankGroupNanoseconds: " + FormatNullableDecimal(timings.MinimumCASToCASDelaySameBankGroupNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumWriteToReadTimeDifferentBankGroupNanoseconds: " + FormatNullableDecimal(timings.MinimumWriteToReadTimeDifferentBankGroupNanoseconds));
        builder.AppendLine(indentationLevel + 1, "MinimumWriteToReadTimeSameBankGroupNanoseconds: " + FormatNullableDecimal(timings.MinimumWriteToReadTimeSameBankGroupNanoseconds));
        builder.AppendLine(indentationLevel + 1, "SameBankRefreshRecoveryTimeNanoseconds: " + FormatNullableDecimal(timings.SameBankRefreshRecoveryTimeNanoseconds));
        builder.AppendLine(indentationLevel + 1, "NormalRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds: " + FormatNullableDecimal(timings.NormalRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds));
        builder.AppendLine(indentationLevel + 1, "FineGranularityRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds: " + FormatNullableDecimal(timings.FineGranularityRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds));
        builder.AppendLine(indentationLevel + 1, "SameBankRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds: " + FormatNullableDecimal(timings.SameBankRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds));
    }

    /// <summary>
    /// Appends optional volatile thermal-sensor data when a snapshot was read
    /// after selecting it.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="volatileData">
    /// Volatile data to format, or <see langword="null"/>.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Keeps thermal current and threshold temperatures in one diagnostic block.
    /// </returns>
    private static void AppendVolatileData(StringBuilder builder, MemoryVolatileData volatileData, int indentationLevel)
    {
        // section header
        builder.AppendLine(indentationLevel, "VolatileData");

        // Render null state
        if (volatileData == null)
        {
            // A null volatile object writes one (null) line and returns, so no sensor lines, PMIC
            // telemetry block or timestamp appear.
            builder.AppendLine(indentationLevel + 1, "(null)");
            return;
        }

        // Append the volatile data that is important for the report
        builder.AppendLine(indentationLevel + 1, "HasThermalSensor: " + FormatNullableBoolean(volatileData.HasThermalSensor));
        // Booleans print True, False or (null), so an enabled flag of False reads differently from
        // an unknown one.
        builder.AppendLine(indentationLevel + 1, "ThermalSensorEnabled: " + FormatNullableBoolean(volatileData.ThermalSensorEnabled));
        // Temperatures and limits use FormatNullableNumber. For example, a reading of 45.25 prints
        // as 45.25 and an absent one as (null).
        builder.AppendLine(indentationLevel + 1, "TemperatureResolutionCelsius: " + FormatNullableNumber(volatileData.TemperatureResolutionCelsius));
        builder.AppendLine(indentationLevel + 1, "TemperatureCelsius: " + FormatNullableNumber(volatileData.TemperatureCelsius));
        // RawTemperature is formatted inline as 0x plus at least four uppercase hex digits, so a
        // raw value of 0x2D0 prints as 0x02D0. The register and ID words below go through
        // FormatNullableWord instead.
        builder.AppendLine(indentationLevel + 1, "RawTemperature: " + (volatileData.RawTemperature.HasValue ? "0x" + volatileData.RawTemperature.Value.ToString("X4", CultureInfo.InvariantCulture) : "(null)"));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorCapabilitiesRegister: " + FormatNullableWord(volatileData.ThermalSensorCapabilitiesRegister));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorConfigurationRegister: " + FormatNullableWord(volatileData.ThermalSensorConfigurationRegister));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorLowLimitCelsius: " + FormatNullableNumber(volatileData.ThermalSensorLowLimitCelsius));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorHighLimitCelsius: " + FormatNullableNumber(volatileData.ThermalSensorHighLimitCelsius));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorCriticalLimitCelsius: " + FormatNullableNumber(volatileData.ThermalSensorCriticalLimitCelsius));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorCriticalLowLimitCelsius: " + FormatNullableNumber(volatileData.ThermalSensorCriticalLowLimitCelsius));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorCriticalHighLimitCelsius: " + FormatNullableNumber(volatileData.ThermalSensorCriticalHighLimitCelsius));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorManufacturerID: " + FormatNullableWord(volatileData.ThermalSensorManufacturerID));
        builder.AppendLine(indentationLevel + 1, "ThermalSensorDeviceID: " + FormatNullableWord(volatileData.ThermalSensorDeviceID));
        // Status and source are concatenated as is, so they show their own string form, and a null
        // gives an empty remainder.
        builder.AppendLine(indentationLevel + 1, "ThermalSensorStatus: " + volatileData.ThermalSensorStatus);
        builder.AppendLine(indentationLevel + 1, "TemperatureSource: " + volatileData.TemperatureSource);
        // PMIC telemetry nests one level below the volatile fields, so its items sit at +2 and
        // their properties at +3 relative to the VolatileData header.
        AppendPMICTelemetry(builder, volatileData.PMICTelemetry, indentationLevel + 1);
        // The timestamp is written after the telemetry block, back at the field level, so it is
        // the last line of the volatile section.
        builder.AppendLine(indentationLevel + 1, "TimestampUtc: " + FormatNullableDateTime(volatileData.TimestampUtc));
    }

    /// <summary>
    /// Appends the PMIC locations of the module.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="PMICLocations">
    /// PMIC locations to render.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Keeps PMIC addresses and identification bytes visible in the report.
    /// </returns>
    private static void AppendPMICLocations(StringBuilder builder, IReadOnlyList<MemoryPMICLocation> PMICLocations, int indentationLevel)
    {
        // The header always appears, and null or empty input writes only (empty) beneath it.
        builder.AppendLine(indentationLevel, "PMICLocations");

        if (PMICLocations == null || PMICLocations.Count == 0)
        {
            builder.AppendLine(indentationLevel + 1, "(empty)");
            return;
        }

        foreach (var PMICLocation in PMICLocations)
        {
            builder.AppendLine(indentationLevel + 1, "- PMIC");
            // Index is decimal and Address is two-digit hex, so an address of 72 prints as 0x48.
            builder.AppendLine(indentationLevel + 2, "Index: " + PMICLocation.Index.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine(indentationLevel + 2, "Address: 0x" + PMICLocation.Address.ToString("X2", CultureInfo.InvariantCulture));
            builder.AppendLine(indentationLevel + 2, "DeviceType: " + PMICLocation.DeviceType);
            // IsPresent is printed through ToString. The three identification bytes go through
            // FormatNullableByte, so an absent ID byte shows (null) rather than a zero.
            builder.AppendLine(indentationLevel + 2, "IsPresent: " + PMICLocation.IsPresent.ToString());
            builder.AppendLine(indentationLevel + 2, "RevisionID: " + FormatNullableByte(PMICLocation.RevisionID));
            builder.AppendLine(indentationLevel + 2, "VendorID0: " + FormatNullableByte(PMICLocation.VendorID0));
            builder.AppendLine(indentationLevel + 2, "VendorID1: " + FormatNullableByte(PMICLocation.VendorID1));
        }
    }

    /// <summary>
    /// Appends PMIC telemetry readings captured with a snapshot.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="telemetry">
    /// Parsed PMIC telemetry readings captured with a snapshot.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Keeps already-decoded rail voltages, currents, and temperatures visible
    /// alongside DIMM volatile thermal state.
    /// </returns>
    private static void AppendPMICTelemetry(StringBuilder builder, IReadOnlyList<MemoryPMICTelemetryData> telemetry, int indentationLevel)
    {
        // Uses the same header-then-(empty) pattern as the other list sections.
        builder.AppendLine(indentationLevel, "PMICTelemetry");

        if (telemetry == null || telemetry.Count == 0)
        {
            builder.AppendLine(indentationLevel + 1, "(empty)");
            return;
        }

        foreach (var Item in telemetry)
        {
            builder.AppendLine(indentationLevel + 1, "- Telemetry");
            builder.AppendLine(indentationLevel + 2, "Name: " + Item.Name);
            builder.AppendLine(indentationLevel + 2, "SensorType: " + Item.SensorType.ToString());
            // Value uses the ten-place number format. Register is shown as a hex word, and
            // Selector and RawValue as hex bytes, through the nullable formatters.
            builder.AppendLine(indentationLevel + 2, "Value: " + FormatNullableNumber(Item.Value));
            builder.AppendLine(indentationLevel + 2, "Unit: " + Item.Unit);
            // Address is padded to two hex digits, so 9 prints as 0x09.
            builder.AppendLine(indentationLevel + 2, "Address: 0x" + Item.Address.ToString("X2", CultureInfo.InvariantCulture));
            builder.AppendLine(indentationLevel + 2, "Register: " + FormatNullableWord(Item.Register));
            builder.AppendLine(indentationLevel + 2, "Selector: " + FormatNullableByte(Item.Selector));
            builder.AppendLine(indentationLevel + 2, "RawValue: " + FormatNullableByte(Item.RawValue));
            builder.AppendLine(indentationLevel + 2, "Source: " + Item.Source);
        }
    }

    /// <summary>
    /// Appends PMIC or SPD voltage data in a scan-friendly table without truncation.
    /// </summary>
    /// <param name="builder">
    /// Text builder receiving report lines.
    /// </param>
    /// <param name="voltages">
    /// Voltage entries captured from SPD fields.
    /// </param>
    /// <param name="indentationLevel">
    /// Zero-based indentation level.
    /// </param>
    /// <returns>
    /// Keeps SPD-byte and derived rail values aligned in the archival report surface.
    /// </returns>
    private static void AppendVoltages(StringBuilder builder, IReadOnlyList<MemoryVoltageData> voltages, int indentationLevel)
    {
        // This method is called for the static voltages at section level and for each extension
        // profile at a deeper level. It depends only on the level it is given.
        builder.AppendLine(indentationLevel, "Voltages");

        if (voltages == null || voltages.Count == 0)
        {
            builder.AppendLine(indentationLevel + 1, "(empty)");
            return;
        }

        foreach (var Item in voltages)
        {
            builder.AppendLine(indentationLevel + 1, "- Voltage");
            builder.AppendLine(indentationLevel + 2, "DataKind: " + Item.DataKind.ToString());
            // SPDByteOffset is printed in decimal, unlike the hex offsets elsewhere. For example,
            // an offset of 18 is dump row 0010 at column 2.
            builder.AppendLine(indentationLevel + 2, "SPDByteOffset: " + Item.SPDByteOffset.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine(indentationLevel + 2, "Rail: " + Item.Rail.ToString());
            // VoltageVolts uses the ten-place number format, so 1.1 prints as 1.1 and a null value
            // as (null).
            builder.AppendLine(indentationLevel + 2, "VoltageVolts: " + FormatNullableNumber(Item.VoltageVolts));
            builder.AppendLine(indentationLevel + 2, "Capabilities: " + Item.Capabilities.ToString());
            builder.AppendLine(indentationLevel + 2, "RegulatorIndex: " + FormatNullableInteger(Item.RegulatorIndex));
            // SuppliedRails lists every rail this one row feeds, comma-separated, or (empty) when
            // there are none.
            builder.AppendLine(indentationLevel + 2, "SuppliedRails: " + FormatVoltageRails(Item.SuppliedRails));
            // RawByte is passed to FormatHex directly, without the (null) fallback that
            // FormatNullableByte adds.
            builder.AppendLine(indentationLevel + 2, "RawByte: " + StringUtilities.FormatHex(Item.RawByte));
        }
    }

    /// <summary>
    /// Formats an integer collection for report lines.
    /// </summary>
    /// <param name="values">
    /// Values to format.
    /// </param>
    /// <returns>
    /// Keeps CAS-latency candidate lists deterministic and explicit when the
    /// raw SPD bitmask exposed no supported values.
    /// </returns>
    private static string FormatIntList(IReadOnlyList<int> values)
    {
        // Values keep their list order and are joined with a comma and space, so 14, 16 and 18
        // print as 14, 16, 18. Null and an empty list both give (empty).
        return values == null || values.Count == 0
            ? "(empty)"
            : string.Join(", ", values.Select(value => value.ToString(CultureInfo.InvariantCulture)).ToArray());
    }

    /// <summary>
    /// Formats a nullable boolean for report lines.
    /// </summary>
    /// <param name="value">
    /// Value to format.
    /// </param>
    /// <returns>
    /// Keeps optional volatile capability values explicit when telemetry has not
    /// been read.
    /// </returns>
    private static string FormatNullableBoolean(bool? value)
    {
        // bool.ToString gives True or False regardless of culture, so only a missing value needs
        // the (null) marker.
        return value.HasValue
            ? value.Value.ToString()
            : "(null)";
    }

    /// <summary>
    /// Formats a nullable UTC timestamp for report lines.
    /// </summary>
    /// <param name="value">
    /// Value to format.
    /// </param>
    /// <returns>
    /// Uses the round-trip format, or the null marker for absent timestamps.
    /// </returns>
    private static string FormatNullableDateTime(DateTime? value)
    {
        // The O pattern writes an ISO 8601 round-trip form with seven fractional-second digits
        // and, for a UTC-kind value, a trailing Z.
        return value.FormatNullableInvariant("O", "(null)");
    }

    /// <summary>
    /// Formats a nullable integer for report lines.
    /// </summary>
    /// <param name="value">
    /// Value to format.
    /// </param>
    /// <returns>
    /// Keeps zero-based absent metadata explicit without collapsing it into an
    /// arbitrary default value.
    /// </returns>
    private static string FormatNullableInteger(int? value)
    {
        // Invariant formatting keeps culture-specific signs out of the text, so a negative value
        // prints with a plain hyphen-minus.
        return value.HasValue
            ? value.Value.ToString(CultureInfo.InvariantCulture)
            : "(null)";
    }

    /// <summary>
    /// Formats a nullable byte as hexadecimal.
    /// </summary>
    /// <param name="value">
    /// Byte value to format.
    /// </param>
    /// <returns>
    /// Makes absent archival byte fields visibly distinct from zero values.
    /// </returns>
    private static string FormatNullableByte(byte? value)
    {
        // Present bytes go to StringUtilities.FormatHex, and only null yields (null), so a zero
        // byte still prints as a hex value.
        return value.HasValue
            ? StringUtilities.FormatHex(value.Value)
            : "(null)";
    }

    /// <summary>
    /// Formats a nullable decimal using a report-stable fractional representation.
    /// </summary>
    /// <param name="value">
    /// Value to format. A null value renders as the null marker.
    /// </param>
    /// <returns>
    /// Invariant decimal text with up to ten fractional digits.
    /// </returns>
    private static string FormatNullableDecimal(decimal? value)
    {
        // In 0.##########, the 0 forces at least one integer digit and each # adds an optional
        // fractional digit. So 0.5 prints as 0.5, 2.50 as 2.5 and 3 as 3, with rounding past ten
        // places.
        return value.FormatNullableInvariant("0.##########", "(null)");
    }

    /// <summary>
    /// Formats an optional number for stable report rows.
    /// </summary>
    /// <param name="value">
    /// Value to format.
    /// </param>
    /// <returns>
    /// Keeps archival report lines distinguishable when an SPD byte is not
    /// mapped to a numeric value.
    /// </returns>
    private static string FormatNullableNumber(double? value)
    {
        // Uses the same pattern as FormatNullableDecimal, but for double. A value such as 0.1,
        // which double stores inexactly, still prints as 0.1 because the extra binary digits fall
        // beyond ten places.
        return value.FormatNullableInvariant("0.##########", "(null)");
    }

    /// <summary>
    /// Formats an optional word for archival report lines.
    /// </summary>
    /// <param name="value">
    /// Value to format.
    /// </param>
    /// <returns>
    /// Keeps missing archival fields distinguishable from legitimate all-zero
    /// words.
    /// </returns>
    private static string FormatNullableWord(ushort? value)
    {
        // A present word, including zero, goes to FormatHex, and only a missing word prints
        // (null).
        return value.HasValue
            ? StringUtilities.FormatHex(value.Value)
            : "(null)";
    }

    /// <summary>
    /// Formats a comma-separated voltage rail span for archival rows that
    /// represent one value supplying more than one SDRAM rail.
    /// </summary>
    /// <param name="rails">
    /// Rails satisfied by the current voltage row.
    /// </param>
    /// <returns>
    /// Stable textual rail inventory.
    /// </returns>
    private static string FormatVoltageRails(IReadOnlyList<MemoryVoltageRail> rails)
    {
        // Rails are named by their ToString form and joined in list order with a comma and space.
        // Null and empty lists both give (empty).
        return rails == null || rails.Count == 0
            ? "(empty)"
            : string.Join(", ", rails.Select(rail => rail.ToString()).ToArray());
    }
}
