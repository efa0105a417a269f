/*
 * Builds the flat list of information rows shown for one memory module from a
 * MemoryModuleSnapshot. Create walks the snapshot's static data in a fixed order: general type,
 * identification, capabilities and voltages, timings, capacity, slot, thermal support, SPD length
 * and CRC, then one summary row plus voltage rows for each extension profile. Every row goes
 * through the two Add overloads, which put the module's ID prefix in front of the row ID and
 * translate the label and category. The Format helpers only build display strings and never touch
 * the list. The list order is the call order, so moving an Add call moves the row.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Abstractions;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Models;
using CyvoMex.Hardware.Localization;
using CyvoMex.Hardware.Memory.Decoding;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Hardware;

/// <summary>
/// Holds no state; each call to Create fills a new list, so rows from different modules are never
/// shared.
/// </summary>
internal static class MemoryHardwareInformationFactory
{
    /// <summary>
    /// Row IDs are the prefix plus one segment per row, so each segment must be unique within a
    /// module. Fixed rows use their key name, voltage rows use their index, and extension profile
    /// rows use their kind and offset. Fixed rows are always added, even when their value is empty.
    /// Capacity, slot, thermal, timing and voltage rows are skipped when their source is null or
    /// empty.
    /// </summary>
    public static IReadOnlyList<IHardwareInformation> Create(MemoryModuleSnapshot snapshot)
    {
        List<IHardwareInformation> result = [];
        MemoryStaticData module = snapshot.StaticData;
        // Made from the snapshot's location in the same way as the module's hardware ID, so every
        // row of one slot shares it.
        string prefix = snapshot.IDPrefix();

        Add(result, prefix, HardwareTextKey.MemoryType,
            HardwareTextKey.GroupMemory, HardwareInformationKind.Text,
            module.MemoryType.ToString(), "");
        // The decoded name is the shown value, and the type code goes into the raw value, so an
        // unknown code can still be read.
        Add(result, prefix, HardwareTextKey.SPDMemoryType,
            HardwareTextKey.GroupMemory, HardwareInformationKind.Text,
            SPDDecoderUtilities.DecodeSPDMemoryType(module.SPDMemoryTypeCode),
            StringUtilities.FormatHex(module.SPDMemoryTypeCode));
        Add(result, prefix, HardwareTextKey.SPDRevision,
            HardwareTextKey.GroupMemory, HardwareInformationKind.Version,
            module.SPDRevision, "");

        Add(result, prefix, HardwareTextKey.ModuleType,
            HardwareTextKey.GroupMemory, HardwareInformationKind.Text,
            module.ModuleType, "");
        Add(result, prefix, HardwareTextKey.ModuleManufacturer,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.ModuleManufacturer, "");
        Add(result, prefix, HardwareTextKey.ModuleManufacturingLocation,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.ModuleManufacturingLocation, "");
        Add(result, prefix, HardwareTextKey.ModuleManufacturingDate,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Date,
            module.ModuleManufacturingDate, "");
        Add(result, prefix, HardwareTextKey.ModuleSerialNumber,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.ModuleSerialNumber, "");
        Add(result, prefix, HardwareTextKey.ModulePartNumber,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.ModulePartNumber, "");
        Add(result, prefix, HardwareTextKey.ModuleRevisionCode,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.ModuleRevisionCode, "");
        Add(result, prefix, HardwareTextKey.DRAMManufacturer,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.DRAMManufacturer, "");
        Add(result, prefix, HardwareTextKey.DRAMStepping,
            HardwareTextKey.GroupIdentification, HardwareInformationKind.Identifier,
            module.DRAMStepping, "");

        Add(result, prefix, HardwareTextKey.ModuleOrganization,
            HardwareTextKey.Capabilities, HardwareInformationKind.Identifier,
            module.ModuleOrganization, "");
        Add(result, prefix, HardwareTextKey.ModuleMemoryBusWidth,
            HardwareTextKey.Capabilities, HardwareInformationKind.Identifier,
            module.ModuleMemoryBusWidth, "");
        // The summary holds only entries of the Voltage kind, joined by semicolons. Regulator
        // entries appear only in the per-entry rows added next.
        Add(result, prefix, HardwareTextKey.SupportedVoltages,
            HardwareTextKey.Capabilities, HardwareInformationKind.Date,
            FormatVoltageSummary(module.Voltages), "");
        // This ID prefix is only the key name, while the extension profile voltage rows also carry
        // the profile kind and offset, so the two sets of IDs stay apart.
        AddVoltages(result, prefix, module.Voltages,
            HardwareTextKey.Voltages,
            nameof(HardwareTextKey.Voltage));

        AddTimings(result, prefix, module.SDRAMTimings);
        double? capacity = module.CapacityGB;
        if (capacity != null)
        {
            // Shown with at most three decimals, so 15.9999 becomes "16" and 7.5 stays "7.5",
            // while the raw value keeps the full default double text. The ID segment is the
            // literal CapacityGB rather than a key name, so it differs from what the key-based
            // overload would build.
            Add(result, prefix,
                "CapacityGB", HardwareTextTranslation.GetText(HardwareTextKey.Capacity),
                HardwareTextKey.Capabilities,
                HardwareInformationKind.Capacity,
                module.CapacityGB.Value.ToString("0.###", CultureInfo.InvariantCulture),
                module.CapacityGB.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (snapshot.Location.SlotName != null)
        {
            // The label comes from the sensor name table, not the hardware text table, and the raw
            // value stays empty.
            Add(result, prefix, "SlotName",
                SensorNameTranslation.GetText(SensorNameKey.Dimm),
                HardwareTextKey.Capabilities,
                HardwareInformationKind.Identifier, snapshot.Location.SlotName);
        }

        // A null result means support is unknown, and the row is then left out rather than shown
        // as false.
        bool? thermalCapability = snapshot.GetThermalCapability();
        if (thermalCapability != null)
        {
            Add(result, prefix, HardwareTextKey.HasThermalSensor,
                HardwareTextKey.Capabilities,
                HardwareInformationKind.Boolean,
                HardwareTextTranslation.GetBoolean(thermalCapability.Value), "");
        }

        // Value and raw value are the same decimal byte count.
        Add(result, prefix, HardwareTextKey.SPDLength,
            HardwareTextKey.Capacity, HardwareInformationKind.Size,
            module.SPDLength.ToString(CultureInfo.InvariantCulture),
            module.SPDLength.ToString(CultureInfo.InvariantCulture));
        // The raw value is the text of the validity flag, or empty when validity is unknown.
        Add(result, prefix, HardwareTextKey.BaseCRC,
            HardwareTextKey.Capacity,
            HardwareInformationKind.Identifier,
            module.BaseCRC, module.BaseCRCValid?.ToString()
            ?? string.Empty);

        // The offset is formatted as three hex digits (832 gives 340, 10 gives 00A) and goes into
        // both the profile row ID and its voltage row prefix. Because of this, two profiles of the
        // same kind at different offsets don't collide.
        foreach (MemoryExtensionProfile profile in module.ExtensionProfiles)
        {
            Add(result, prefix,
                HardwareIDUtilities.CombineSegments(
                [
                    nameof(HardwareTextKey.Profile),
                    profile.ProfileKind.ToString(),
                    profile.Offset.ToString("X3", CultureInfo.InvariantCulture)
                ]),
                HardwareTextTranslation.GetText(HardwareTextKey.Profile) + " "
                    + profile.ProfileKind,
                HardwareTextKey.SPD,
                HardwareInformationKind.Date,
                FormatProfileName(profile), FormatProfileDetails(profile));
            AddVoltages(result, prefix, profile.Voltages,
                HardwareTextKey.ProfileVoltages,
                HardwareIDUtilities.CombineSegments(
                [
                    nameof(HardwareTextKey.ProfileVoltages),
                    profile.ProfileKind.ToString(),
                    profile.Offset.ToString("X3", CultureInfo.InvariantCulture)
                ]));
        }

        return result;
    }

    /// <summary>
    /// Shorthand for rows whose ID segment is the key's enum name and whose label is the key's
    /// translated text.
    /// </summary>
    private static void Add(List<IHardwareInformation> result,
        string prefix, HardwareTextKey name,
        HardwareTextKey category, HardwareInformationKind kind,
        string value, string rawValue = "")
    {
        Add(
            result, prefix, name.ToString(), HardwareTextTranslation.GetText(name),
            category, kind, value, rawValue);
    }

    private static void Add(List<IHardwareInformation> result,
        string prefix, string informationID, string name,
        HardwareTextKey category, HardwareInformationKind kind,
        string value, string rawValue = "")
    {
        // The category key is translated here for every row, so callers pass keys and never text.
        result.Add(new HardwareInformation(
            HardwareIDUtilities.CombineSegments([prefix, informationID]),
            name, HardwareTextTranslation.GetText(category), kind,
            value, rawValue));
    }

    private static void AddVoltages(
        List<IHardwareInformation> result, string prefix,
        IReadOnlyList<MemoryVoltageData> voltages, HardwareTextKey category,
        string idPrefix)
    {
        // Null and empty lists add no rows.
        if (voltages is null || voltages.Count == 0)
        {
            return;
        }

        // IDs use the zero-based index while labels count from one, so the third entry gets ID
        // segment 2 and a label ending in 3. The raw value pairs the SPD byte offset in decimal
        // with the raw byte in hex form.
        for (int index = 0; index < voltages.Count; index++)
        {
            MemoryVoltageData voltage = voltages[index];
            Add(result, prefix,
                HardwareIDUtilities.CombineSegments([idPrefix,
                    index.ToString(CultureInfo.InvariantCulture)]),
                HardwareTextTranslation.GetText(HardwareTextKey.Voltage) + " "
                    + (index + 1).ToString(CultureInfo.InvariantCulture),
                category, HardwareInformationKind.Date,
                FormatVoltageData(voltage),
                HardwareTextTranslation.GetText(HardwareTextKey.SPDByte) + " "
                    + voltage.SPDByteOffset.ToString(
                        CultureInfo.InvariantCulture) + " "
                    + StringUtilities.FormatHex(voltage.RawByte));
        }
    }


    /// <summary>
    /// Lists the set flags in the fixed order Nominal, Operable, Endurant, Present, whatever their
    /// bit order. For example, Nominal plus Endurant gives their two translated names joined by a
    /// comma, and no flags give an empty string.
    /// </summary>
    private static string FormatCapabilities(
        MemoryVoltageCapability capabilities)
    {
        List<string> values = [];
        AddCapability(values, capabilities, MemoryVoltageCapability.Nominal,
            HardwareTextKey.Nominal);
        AddCapability(values, capabilities, MemoryVoltageCapability.Operable,
            HardwareTextKey.Operable);
        AddCapability(values, capabilities, MemoryVoltageCapability.Endurant,
            HardwareTextKey.Endurant);
        AddCapability(values, capabilities, MemoryVoltageCapability.Present,
            HardwareTextKey.Present);
        return string.Join(", ", values.ToArray());
    }

    /// <summary>
    /// Only the parts that are present are joined with semicolons, so a profile with none of them
    /// gives an empty string. The signature part shows the profile's offset in hex, not the
    /// signature text.
    /// </summary>
    private static string FormatProfileDetails(MemoryExtensionProfile profile)
    {
        List<string> values = [];
        if (profile.HasASCIISignature)
        {
            values.Add(HardwareTextTranslation.GetText(HardwareTextKey.ASCIISignature) + ": 0x"
                + profile.Offset.ToString("X3", CultureInfo.InvariantCulture));
        }

        if (profile.PMICCount != null)
        {
            values.Add(HardwareTextTranslation.GetText(HardwareTextKey.PMICCount) + ": "
                + profile.PMICCount.Value.ToString(CultureInfo.InvariantCulture));
        }

        if (profile.PMICVoltageStepMillivolts != null)
        {
            values.Add(HardwareTextTranslation.GetText(HardwareTextKey.PMICVoltageStepSize) + ": "
                + profile.PMICVoltageStepMillivolts.Value.ToString(CultureInfo.InvariantCulture)
                + " mV");
        }

        if (profile.ProfileFlags != null)
        {
            values.Add(HardwareTextTranslation.GetText(HardwareTextKey.ProfileFlags) + ": "
                + StringUtilities.FormatHex(profile.ProfileFlags.Value));
        }

        if (profile.TimingFlags != null)
        {
            values.Add(HardwareTextTranslation.GetText(HardwareTextKey.TimingFlags) + ": "
                + StringUtilities.FormatHex(profile.TimingFlags.Value));
        }

        return string.Join("; ", values.ToArray());
    }

    /// <summary>
    /// Gives the kind, the translated profile word, then the index and revision when present. For
    /// example, index 2 and revision 1.0 append " 2 1.0", and a blank revision is skipped.
    /// </summary>
    private static string FormatProfileName(MemoryExtensionProfile profile)
    {
        string value = profile.ProfileKind + " "
            + HardwareTextTranslation.GetText(HardwareTextKey.Profile);
        if (profile.ProfileIndex != null)
        {
            value += " " + profile.ProfileIndex.Value.ToString(CultureInfo.InvariantCulture);
        }

        if (!string.IsNullOrWhiteSpace(profile.Revision))
        {
            value += " " + profile.Revision;
        }

        return value;
    }

    /// <summary>
    /// Only Host and MemoryController have translations; every other rail shows its enum name.
    /// </summary>
    private static string FormatRail(MemoryVoltageRail rail)
    {
        return rail switch
        {
            MemoryVoltageRail.Host => HardwareTextTranslation.GetText(HardwareTextKey.Host),
            MemoryVoltageRail.MemoryController
                => HardwareTextTranslation.GetText(HardwareTextKey.MemoryController),
            _ => rail.ToString()
        };
    }

    private static string FormatVoltageData(MemoryVoltageData voltage)
    {
        // Regulator entries say which rails a regulator feeds and show no voltage. A missing
        // regulator index shows as 0, and an empty rail list shows the translated Present text.
        if (voltage.DataKind == MemoryVoltageDataKind.RegulatorSourcing)
        {
            string regulator = HardwareTextTranslation.GetText(HardwareTextKey.VoltageRegulator) + " "
                + voltage.RegulatorIndex.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
            string rails = voltage.SuppliedRails.Count == 0
                ? HardwareTextTranslation.GetText(HardwareTextKey.Present)
                : string.Join(", ", voltage.SuppliedRails.Select(FormatRail).ToArray());
            return regulator + ": " + rails;
        }

        // Voltage entries show the rail and the voltage, then a colon and the capabilities when
        // any flag is set. A null voltage adds no number.
        string capabilities = FormatCapabilities(voltage.Capabilities);
        string rail = FormatRail(voltage.Rail) + " "
            + FormatNullableVoltage(voltage.VoltageVolts);
        return string.IsNullOrWhiteSpace(capabilities)
            ? rail
            : rail + ": " + capabilities;
    }

    private static string FormatVoltageSummary(
        IReadOnlyList<MemoryVoltageData> voltages)
    {
        if (voltages is null || voltages.Count == 0)
        {
            return string.Empty;
        }

        // Regulator-sourcing entries are filtered out here because they carry no voltage to
        // summarise.
        return string.Join("; ", voltages
            .Where(voltage
                => voltage.DataKind == MemoryVoltageDataKind.Voltage)
            .Select(FormatVoltageData).ToArray());
    }

    private static void AddCapability(List<string> values,
        MemoryVoltageCapability capabilities, MemoryVoltageCapability capability,
        HardwareTextKey textKey)
    {
        // Tests one flag at a time, so a combined value is split into its named parts.
        if ((capabilities & capability) != 0)
        {
            values.Add(HardwareTextTranslation.GetText(textKey));
        }
    }

    /// <summary>
    /// Null timing data adds nothing. AddTiming also skips each null value inside it, so a module
    /// only gets rows for the timings it has, in the order of these calls.
    /// </summary>
    private static void AddTimings(List<IHardwareInformation> result,
        string prefix, MemoryTimingData timings)
    {
        if (timings is null)
        {
            return;
        }

        AddTiming(result, prefix, HardwareTextKey.MediumTimeBase,
            timings.MediumTimeBaseNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.FineTimeBase,
            timings.FineTimeBaseNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.MinimumCycleTime,
            timings.MinimumCycleTimeNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.MaximumCycleTime,
            timings.MaximumCycleTimeNanoseconds);
        // All supported latencies become a single row, so 22, 24 and 26 show as "CL22, CL24,
        // CL26". A null or empty set adds no row.
        if (timings.CASLatenciesSupported != null
            && timings.CASLatenciesSupported.Count > 0)
        {
            Add(result, prefix, HardwareTextKey.CASLatenciesSupported,
                HardwareTextKey.Timings, HardwareInformationKind.Date,
                string.Join(", ", timings.CASLatenciesSupported
                    .Select(value => "CL"
                        + value.ToString(CultureInfo.InvariantCulture)).ToArray()));
        }

        AddTiming(result, prefix, HardwareTextKey.MinimumCASLatencyTime,
            timings.MinimumCASLatencyTimeNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.MinimumWriteRecoveryTime,
            timings.MinimumWriteRecoveryTimeNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.MinimumRASToCASDelayTime,
            timings.MinimumRASToCASDelayTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumActivateToActivateDelayTime,
            timings.MinimumActivateToActivateDelayTimeNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.MinimumRowPrechargeDelayTime,
            timings.MinimumRowPrechargeDelayTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumActiveToPrechargeDelayTime,
            timings.MinimumActiveToPrechargeDelayTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumActiveToActiveRefreshDelayTime,
            timings.MinimumActiveToActiveRefreshDelayTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumRefreshRecoveryDelayTime,
            timings.MinimumRefreshRecoveryDelayTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumRefreshRecoveryDelayTime1,
            timings.MinimumRefreshRecoveryDelayTime1Nanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumRefreshRecoveryDelayTime2,
            timings.MinimumRefreshRecoveryDelayTime2Nanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumRefreshRecoveryDelayTime4,
            timings.MinimumRefreshRecoveryDelayTime4Nanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumWriteToReadTime,
            timings.MinimumWriteToReadTimeNanoseconds);
        AddTiming(result, prefix, HardwareTextKey.MinimumReadToPrechargeTime,
            timings.MinimumReadToPrechargeTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumFourActivateWindowTime,
            timings.MinimumFourActivateWindowTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey
                .MinimumActivateToActivateDelayDifferentBankGroup,
            timings.MinimumActivateToActivateDelayDifferentBankGroupNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey
                .MinimumActivateToActivateDelaySameBankGroup,
            timings.MinimumActivateToActivateDelaySameBankGroupNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumCASToCASDelaySameBankGroup,
            timings.MinimumCASToCASDelaySameBankGroupNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumWriteToReadTimeDifferentBankGroup,
            timings.MinimumWriteToReadTimeDifferentBankGroupNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.MinimumWriteToReadTimeSameBankGroup,
            timings.MinimumWriteToReadTimeSameBankGroupNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.SameBankRefreshRecoveryTime,
            timings.SameBankRefreshRecoveryTimeNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.NormalRefreshRecoveryTime3DSDifferentLogicalRank,
            timings.NormalRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.FineGranularityRefreshRecoveryTime3DSDifferentLogicalRank,
            timings.FineGranularityRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds);
        AddTiming(result, prefix,
            HardwareTextKey.SameBankRefreshRecoveryTime3DSDifferentLogicalRank,
            timings.SameBankRefreshRecoveryTime3DSDifferentLogicalRankNanoseconds);
    }

    /// <summary>
    /// The shown value has up to ten decimals and a ns suffix, while the raw value keeps the
    /// decimal's own scale. For example, 13.750 shows as "13.75 ns" with raw value "13.750".
    /// </summary>
    private static void AddTiming(List<IHardwareInformation> result,
        string prefix, HardwareTextKey name, decimal? value)
    {
        if (value == null)
        {
            return;
        }

        Add(result, prefix, name, HardwareTextKey.Timings,
            HardwareInformationKind.Capacity, FormatTiming(value.Value),
            value.Value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Rounds to at most two decimals, so 1.2 gives "1.2 V" and 1.35 gives "1.35 V". A null voltage
    /// gives an empty string.
    /// </summary>
    private static string FormatNullableVoltage(double? voltage)
    {
        if (voltage == null)
        {
            return string.Empty;
        }

        return voltage.Value.ToString("0.##", CultureInfo.InvariantCulture) + " V";
    }

    /// <summary>
    /// Ten optional decimals keep small timebase values visible without padding whole numbers, so 1
    /// shows as "1 ns".
    /// </summary>
    private static string FormatTiming(decimal value)
    {
        return value.ToString("0.##########", CultureInfo.InvariantCulture) + " ns";
    }
}
