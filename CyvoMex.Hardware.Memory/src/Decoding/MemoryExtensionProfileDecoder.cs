/*
 * Finds memory overclocking profiles in a module's SPD bytes and returns them in a fixed order.
 * DDR5 XMP profiles come first, read from a fixed header and slot table. EXPO profiles come next,
 * located by the first ASCII "EXPO" signature. Last, a bare entry is added for an ASCII "XMP" or
 * "EXPO" signature, but only when neither earlier pass produced a profile of that kind. Structured
 * profiles carry their SPD offset, a revision string, a 1-based profile number and per-rail
 * voltages built by MemoryVoltageDecoder. Range checks end a pass early rather than throw, so a
 * truncated dump simply yields fewer profiles.
 */
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Models;
using System.Text;
using static CyvoMex.Core.Extensions.ByteArrayExtensions;

namespace CyvoMex.Hardware.Memory.Decoding;

internal static class MemoryExtensionProfileDecoder
{
    private const int DDR5XMPHeaderOffset = 0x02DC;
    private const int DDR5XMPProfileOffset = 0x031C;
    /// <summary>
    /// XMP slots are 0x40 bytes apart starting at 0x031C, so the five slots begin at 0x031C,
    /// 0x035C, 0x039C, 0x03DC and 0x041C.
    /// </summary>
    private const int DDR5XMPProfileStride = 0x40;
    private const int DDR5XMPMaximumProfileCount = 5;
    private const int DDR5EXPOMaximumProfileCount = 2;
    private const int DDR5EXPOProfileVoltageOffsetFromSignature = 10;
    /// <summary>
    /// EXPO profiles are 40 bytes apart, and the first begins 10 bytes after the signature.
    /// </summary>
    private const int DDR5EXPOProfileStride = 40;
    /// <summary>
    /// Compared against a little-endian 16-bit read, so byte 0x02DC must be 0x0C and byte 0x02DD
    /// must be 0x4A.
    /// </summary>
    private const ushort DDR5XMPSignature = 0x4A0C;

    private static readonly byte[] s_EXPOSignature = Encoding.ASCII.GetBytes("EXPO");
    private static readonly byte[] s_XMPSignature = Encoding.ASCII.GetBytes("XMP");

    public static IReadOnlyList<MemoryExtensionProfile> Decode(byte[] SPD)
    {
        List<MemoryExtensionProfile> result = new();

        // The order matters, because the ASCII fallbacks below only add an entry when no
        // structured profile of the same kind is already in the list.
        AddDDR5XMPProfiles(result, SPD);
        AddDDR5EXPOProfiles(result, SPD);
        AddASCIIProfileIfPresent(result, SPD, s_XMPSignature, MemoryExtensionProfileKind.XMP);
        AddASCIIProfileIfPresent(result, SPD, s_EXPOSignature, MemoryExtensionProfileKind.EXPO);

        return result;
    }

    private static void AddASCIIProfileIfPresent(List<MemoryExtensionProfile> profiles, byte[] SPD, byte[] signature, MemoryExtensionProfileKind kind)
    {
        int offset = IndexOf(SPD, signature);
        // A signature can be present while the structured pass added nothing, for example when no
        // EXPO profile is enabled, and then this still adds one entry for it.
        if (offset < 0 || profiles.Any(profile => profile.ProfileKind == kind))
        {
            return;
        }

        // This entry holds only the kind, the signature offset and the true flag, with an empty
        // revision and no number or voltages.
        profiles.Add(new MemoryExtensionProfile(kind, offset, string.Empty, null, true, null, null, null, null, null));
    }

    private static void AddDDR5XMPProfiles(List<MemoryExtensionProfile> profiles, byte[] SPD)
    {
        // Nine bytes (0x02DC..0x02E4) must exist because header bytes +2, +7 and +8 are read
        // below.
        if (!SPD.HasRange(DDR5XMPHeaderOffset, 0x09) || SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, DDR5XMPHeaderOffset) != DDR5XMPSignature)
        {
            return;
        }

        string revision = SPDDecoderUtilities.DecodeRevision(SPD[DDR5XMPHeaderOffset + 0x0002]);
        int voltageFormat = SPD[DDR5XMPHeaderOffset + 0x0007];
        // Bit 2 of header byte +8 selects 10, otherwise 5, and the value is stored on every XMP
        // profile from this header.
        int voltageOffset = (SPD[DDR5XMPHeaderOffset + 0x0008] & 0x04) != 0 ? DDR5EXPOProfileVoltageOffsetFromSignature : 0x05;

        for (int index = 0; index < DDR5XMPMaximumProfileCount; index++)
        {
            int profileOffset = DDR5XMPProfileOffset + (index * DDR5XMPProfileStride);
            if (!SPD.HasRange(profileOffset, DDR5XMPProfileStride))
            {
                break;
            }

            // If a slot starts with "EXPO", the EXPO block occupies the table from here on, so
            // scanning stops.
            if (StartsWith(SPD, profileOffset, s_EXPOSignature))
            {
                break;
            }

            ushort nominalVoltage = SPDDecoderUtilities.ReadUInt16LittleEndian(SPD, profileOffset + 0x05);
            // Skipped slots still use up their index, so numbers stay tied to slot position and
            // can have gaps (for example 1 and 3).
            if (nominalVoltage < DDR5EXPOProfileVoltageOffsetFromSignature || nominalVoltage == 0xFFFF)
            {
                continue;
            }

            // The byte order within a slot is VDD at +1, VDDQ at +2, VPP at +0 and memory
            // controller at +4.
            IReadOnlyList<MemoryVoltageData> voltages = new MemoryVoltageData[]
            {
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset + 0x01, MemoryVoltageRail.VDD, SPD[profileOffset + 0x01]),
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset + 0x02, MemoryVoltageRail.VDDQ, SPD[profileOffset + 0x02]),
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset, MemoryVoltageRail.VPP, SPD[profileOffset]),
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset + 0x04, MemoryVoltageRail.MemoryController, SPD[profileOffset + 0x04])
            };

            profiles.Add(new MemoryExtensionProfile(
                MemoryExtensionProfileKind.XMP,
                profileOffset,
                revision,
                index + 1,
                false,
                voltageFormat,
                voltageOffset,
                null,
                null,
                voltages));
        }
    }

    private static void AddDDR5EXPOProfiles(List<MemoryExtensionProfile> profiles, byte[] SPD)
    {
        // Only the first "EXPO" match in the whole array is used.
        int signatureOffset = IndexOf(SPD, s_EXPOSignature);
        if (signatureOffset < 0 || !SPD.HasRange(signatureOffset, 0x08))
        {
            return;
        }

        string revision = SPDDecoderUtilities.DecodeRevision(SPD[signatureOffset + 0x04]);
        // Bit 0 of byte +7 after the signature selects 10, otherwise 5.
        int voltageOffset = (SPD[signatureOffset + 0x07] & 0x01) != 0 ? DDR5EXPOProfileVoltageOffsetFromSignature : 0x05;

        for (int index = 0; index < DDR5EXPOMaximumProfileCount; index++)
        {
            int nibbleShift = index * 4;
            // Each profile owns one nibble, with profile 1 in the low nibble and profile 2 in the
            // high nibble. For example, 0x31 gives 0x1 and 0x3, so both have bit 0 set and are
            // decoded.
            int enabledBits =SPD[signatureOffset + 0x05] >> nibbleShift & 0x0F;
            if ((enabledBits & 0x01) == 0)
            {
                continue;
            }

            int tCLBits = SPD[signatureOffset + 0x06] >> nibbleShift & 0x0F;
            // With the signature at 0x0340, profile 1 starts at 0x034A and profile 2 at 0x0372.
            int profileOffset = signatureOffset + DDR5EXPOProfileVoltageOffsetFromSignature + (index * DDR5EXPOProfileStride);
            if (!SPD.HasRange(profileOffset, 0x04))
            {
                break;
            }

            List<MemoryVoltageData> voltages = new()
            {
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset, MemoryVoltageRail.VDD, SPD[profileOffset]),
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset + 0x01, MemoryVoltageRail.VDDQ, SPD[profileOffset + 0x01]),
                MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset + 0x02, MemoryVoltageRail.VPP, SPD[profileOffset + 0x02])
            };

            // A zero byte means no VDDP value, so that rail is left out instead of reported as 0
            // V.
            if (SPD[profileOffset + 0x03] != 0)
            {
                voltages.Add(MemoryVoltageDecoder.CreateDDR5ProfileVoltage(profileOffset + 0x03, MemoryVoltageRail.VDDP, SPD[profileOffset + 0x03]));
            }

            profiles.Add(new MemoryExtensionProfile(
                MemoryExtensionProfileKind.EXPO,
                profileOffset,
                revision,
                index + 1,
                false,
                null,
                voltageOffset,
                (byte)enabledBits,
                (byte)tCLBits,
                voltages));
        }
    }

    /// <summary>
    /// Naive forward scan that returns the first match. It returns -1 for a null input, an empty
    /// needle or a needle longer than the haystack.
    /// </summary>
    private static int IndexOf(byte[] haystack, byte[] needle)
    {
        if (haystack == null || needle == null || needle.Length == 0 || needle.Length > haystack.Length)
        {
            return -1;
        }

        for (int offset = 0; offset <= haystack.Length - needle.Length; offset++)
        {
            bool match = true;
            for (int index = 0; index < needle.Length; index++)
            {
                if (haystack[offset + index] != needle[index])
                {
                    match = false;
                    break;
                }
            }

            if (match)
            {
                return offset;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns false when the needle's span does not fit at the offset, so callers can probe near
    /// the array end without an exception.
    /// </summary>
    private static bool StartsWith(byte[] haystack, int offset, byte[] needle)
    {
        if (!haystack.HasRange(offset, needle?.Length ?? 0))
        {
            return false;
        }

        for (int index = 0; index < needle.Length; index++)
        {
            if (haystack[offset + index] != needle[index])
            {
                return false;
            }
        }

        return true;
    }
}
