/*
 * Turns SPD voltage bytes into MemoryVoltageData entries, each tagged with its source byte offset,
 * rail, voltage and capability flags. DDR3 and DDR4 read one fixed byte each (6 and 11). DDR5
 * reads three base rail bytes at 0x10..0x12 plus up to four regulator descriptors.
 * CreateDDR5ProfileVoltage is the entry point MemoryExtensionProfileDecoder uses for profile
 * rails.
 */
using CyvoMex.Hardware.Memory.Models;
using static CyvoMex.Core.Extensions.ByteArrayExtensions;

namespace CyvoMex.Hardware.Memory.Decoding;

internal static class MemoryVoltageDecoder
{
    private const double DDR5ProfileVoltageStep = 0.05;

    /// <summary>
    /// The 1.5 V entry is always returned. Bit 0 clear makes it nominal and operable, and bit 0 set
    /// leaves it operable only. For example, 0x03 yields 1.5 V operable and 1.35 V operable.
    /// </summary>
    public static IReadOnlyList<MemoryVoltageData> DecodeDDR3ModuleVoltages(byte value)
    {
        List<MemoryVoltageData> result = new()
        {
            new MemoryVoltageData(6,
                MemoryVoltageRail.VDD,
                1.5,
                (value & 0x01) == 0 ? MemoryVoltageCapability.Nominal | MemoryVoltageCapability.Operable : MemoryVoltageCapability.Operable,
                value)
        };

        if ((value & 0x02) != 0)
        {
            result.Add(new MemoryVoltageData(6, MemoryVoltageRail.VDD, 1.35, MemoryVoltageCapability.Operable, value));
        }

        if ((value & 0x04) != 0)
        {
            result.Add(new MemoryVoltageData(6, MemoryVoltageRail.VDD, 1.25, MemoryVoltageCapability.Operable, value));
        }

        return result;
    }

    /// <summary>
    /// Bit 0 adds operable and bit 1 adds endurant on a single 1.2 V entry. A byte with neither bit
    /// yields an empty list.
    /// </summary>
    public static IReadOnlyList<MemoryVoltageData> DecodeDDR4ModuleVoltages(byte value)
    {
        MemoryVoltageCapability capability = MemoryVoltageCapability.None;

        if ((value & 0x01) != 0)
        {
            capability |= MemoryVoltageCapability.Operable;
        }

        if ((value & 0x02) != 0)
        {
            capability |= MemoryVoltageCapability.Endurant;
        }

        if (capability == MemoryVoltageCapability.None)
        {
            return Array.Empty<MemoryVoltageData>();
        }

        return new MemoryVoltageData[]
        {
            new MemoryVoltageData(11, MemoryVoltageRail.VDD, 1.2, capability, value)
        };
    }

    public static IReadOnlyList<MemoryVoltageData> DecodeDDR5BaseVoltages(byte VDD, byte VDDQ, byte VPP)
    {
        List<MemoryVoltageData> result = new();
        AddDDR5BaseVoltage(result, MemoryVoltageRail.VDD, 1.1, 0x10, VDD);
        AddDDR5BaseVoltage(result, MemoryVoltageRail.VDDQ, 1.1, 0x11, VDDQ);
        AddDDR5BaseVoltage(result, MemoryVoltageRail.VPP, 1.8, 0x12, VPP);

        return result;
    }

    /// <summary>
    /// All three base bytes 0x10..0x12 must be present, otherwise nothing is returned, regulators
    /// included.
    /// </summary>
    public static IReadOnlyList<MemoryVoltageData> DecodeDDR5ModuleVoltages(byte[] SPD)
    {
        if (!SPD.HasRange(0x10, 0x03))
        {
            return Array.Empty<MemoryVoltageData>();
        }

        List<MemoryVoltageData> result = new();
        result.AddRange(DecodeDDR5BaseVoltages(SPD[0x10], SPD[0x11], SPD[0x12]));
        AddDDR5VoltageRegulators(result, SPD);

        return result;
    }

    /// <summary>
    /// Profile voltages are always flagged nominal, whatever the raw byte holds.
    /// </summary>
    public static MemoryVoltageData CreateDDR5ProfileVoltage(int spdByteOffset, MemoryVoltageRail rail, byte rawValue)
    {
        return new MemoryVoltageData(spdByteOffset, rail, DecodeDDR5ProfileVoltage(rawValue), MemoryVoltageCapability.Nominal, rawValue);
    }

    /// <summary>
    /// Each flag is granted when its bit field is zero: the upper nibble for nominal, bits 2-3 for
    /// operable and bits 0-1 for endurant. For example, 0xF4 gives endurant only, and a byte with
    /// every field set adds no entry.
    /// </summary>
    private static void AddDDR5BaseVoltage(List<MemoryVoltageData> result, MemoryVoltageRail rail, double voltage, int byteOffset, byte rawValue)
    {
        MemoryVoltageCapability capability = MemoryVoltageCapability.None;

        if ((rawValue & 0xF0) == 0)
        {
            capability |= MemoryVoltageCapability.Nominal;
        }

        if ((rawValue & 0x0C) == 0)
        {
            capability |= MemoryVoltageCapability.Operable;
        }

        if ((rawValue & 0x03) == 0)
        {
            capability |= MemoryVoltageCapability.Endurant;
        }

        if (capability == MemoryVoltageCapability.None)
        {
            return;
        }

        result.Add(new MemoryVoltageData(byteOffset, rail, voltage, capability, rawValue));
    }

    /// <summary>
    /// Bits 5-6 give whole volts and bits 0-4 give 0.05 V steps; bit 7 is ignored. For example,
    /// 0x2C gives 1 + 12 × 0.05 = 1.60 V.
    /// </summary>
    private static double DecodeDDR5ProfileVoltage(byte rawValue)
    {
        return ((rawValue >> 5 & 0x03) + ((rawValue & 0x1F) * DDR5ProfileVoltageStep));
    }

    private static void AddDDR5VoltageRegulators(List<MemoryVoltageData> result, byte[] SPD)
    {
        for (int index = 0; index < 4; index++)
        {
            // Descriptors sit 4 bytes apart at 0x014E, 0x0152, 0x0156 and 0x015A. The first one
            // out of range ends the scan.
            int byteOffset = 0x014E + index * 4;
            if (!SPD.HasRange(byteOffset, 0x01))
            {
                return;
            }

            byte descriptor = SPD[byteOffset];
            // Bit 7 marks the regulator as present. Bits 0-4 then list the rails it supplies, so
            // 0x83 gives VDD1 and VDD2H.
            if ((descriptor & 0x80) == 0)
            {
                continue;
            }

            List<MemoryVoltageRail> suppliedRails = new();
            AddSuppliedRail(suppliedRails, descriptor, 0x01, MemoryVoltageRail.VDD1);
            AddSuppliedRail(suppliedRails, descriptor, 0x02, MemoryVoltageRail.VDD2H);
            AddSuppliedRail(suppliedRails, descriptor, 0x04, MemoryVoltageRail.VDD2L);
            AddSuppliedRail(suppliedRails, descriptor, 0x08, MemoryVoltageRail.VDD2);
            AddSuppliedRail(suppliedRails, descriptor, 0x10, MemoryVoltageRail.VDDQ);

            // Regulator entries carry no voltage and the Unknown rail. The rails they feed go in
            // the supplied-rail list, and the loop index identifies which regulator it is.
            result.Add(new MemoryVoltageData(
                byteOffset,
                MemoryVoltageRail.Unknown,
                null,
                MemoryVoltageCapability.Present,
                descriptor,
                MemoryVoltageDataKind.RegulatorSourcing,
                index,
                suppliedRails));
        }
    }

    private static void AddSuppliedRail(List<MemoryVoltageRail> suppliedRails, byte descriptor, byte mask, MemoryVoltageRail rail)
    {
        if ((descriptor & mask) != 0)
        {
            suppliedRails.Add(rail);
        }
    }
}
