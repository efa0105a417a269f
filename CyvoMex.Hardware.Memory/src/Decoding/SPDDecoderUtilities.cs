/*
 * Shared SPD helpers used by the decoders: JEP106 maker ID and name, BCD production year and week,
 * revision nibbles, serial hex, memory type code mapping, a bounds-checked little-endian read and
 * a CRC-16. Range checks return empty strings or 0 instead of throwing, so a zero result can also
 * mean the bytes were missing.
 */
using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Generated;
using System.Globalization;
using static CyvoMex.Core.Extensions.ByteArrayExtensions;

namespace CyvoMex.Hardware.Memory.Decoding;

internal static class SPDDecoderUtilities
{
    public static string DecodeManufacturerID(byte[] data, int offset)
    {
        if (!data.HasRange(offset, 0x02))
        {
            return string.Empty;
        }

        // The first byte is the continuation count, so the bank is that count plus one. For
        // example, 0x85 0x12 gives "JEP106(Bank 6, Code 0x12)".
        byte continuationCode = NormalizeJEP106ContinuationCode(data[offset]);
        byte code = data[offset + 0x01];
        int bank = continuationCode + 1;

        return "JEP106(Bank " + bank.ToString(CultureInfo.InvariantCulture) + ", Code 0x" + code.ToString("X2", CultureInfo.InvariantCulture) + ")";
    }

    public static string DecodeManufacturerName(byte[] data, int offset)
    {
        if (!data.HasRange(offset, 0x02))
        {
            return string.Empty;
        }

        byte continuationCode = NormalizeJEP106ContinuationCode(data[offset]);
        byte code = data[offset + 0x01];

        // The lookup takes the continuation count, not the bank number, and returns an empty
        // string for an unlisted pair.
        return TryGetKnownManufacturerName(continuationCode, code);
    }

    public static string DecodeManufacturingDate(byte[] data, int offset)
    {
        if (!data.HasRange(offset, 0x02))
        {
            return string.Empty;
        }

        // Each BCD nibble pair gives two decimal digits, so byte 0x12 becomes 12, not 18. A byte
        // with a nibble above 9 is used as its plain value instead.
        int year = NormalizeBcd(data[offset]) + 2000;
        int week = NormalizeBcd(data[offset + 0x01]);

        // Two zero bytes mean no date was written, so an empty string is returned rather than a
        // week 0 date.
        if (year == 2000 && week == 0x00)
        {
            return string.Empty;
        }

        return year.ToString("0000", CultureInfo.InvariantCulture) + "-W" + week.ToString("00", CultureInfo.InvariantCulture);
    }

    public static string DecodeRevision(byte revision)
    {
        // The high and low nibbles are printed in decimal, so 0x12 gives "1.2" and 0x1A gives
        // "1.10".
        return (revision >> 0x04 & 0x0F).ToString(CultureInfo.InvariantCulture) + "." + (revision & 0x0F).ToString(CultureInfo.InvariantCulture);
    }

    public static string DecodeSerialNumber(byte[] data, int offset, int length)
    {
        return StringUtilities.ToHexString(data, offset, length, string.Empty);
    }

    public static string DecodeSPDMemoryType(byte value)
    {
        return value switch
        {
            0x0B => "DDR3 SDRAM",
            0x0C => "DDR4 SDRAM",
            0x0E => "DDR4E SDRAM",
            0x0F => "LPDDR3 SDRAM",
            0x10 => "LPDDR4 SDRAM",
            0x11 => "LPDDR4X SDRAM",
            0x12 => "DDR5 SDRAM",
            0x13 => "LPDDR5 SDRAM",
            _ => "0x" + value.ToString("X2", CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// LPDDR codes fold into their DDR family, and any unlisted code maps to Other.
    /// </summary>
    public static MemoryType ToPortableMemoryType(this byte SPDMemoryTypeCode)
    {
        return SPDMemoryTypeCode switch
        {
            0x0B or 0x0F => MemoryType.DDR3,
            0x0C or 0x0E or 0x10 or 0x11 => MemoryType.DDR4,
            0x12 or 0x13 => MemoryType.DDR5,
            _ => MemoryType.Other
        };
    }

    public static ushort ReadUInt16LittleEndian(byte[] data, int offset)
    {
        if (!data.HasRange(offset, 0x02))
        {
            return 0;
        }

        return data.ToUInt16LittleEndian(offset);
    }

    /// <summary>
    /// CRC-16 with polynomial 0x1021, initial value 0, MSB-first and no final XOR (the XMODEM
    /// form). It returns 0 when the range does not fit.
    /// </summary>
    public static ushort CalculateCRC16(byte[] data, int offset, int length)
    {
        if (!data.HasRange(offset, length))
        {
            return 0;
        }

        const ushort polynomial = 0x1021;
        ushort crc = 0x0000;

        for (int index = 0; index < length; index++)
        {
            crc ^= (ushort)(data[offset + index] << 8);

            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 0x8000) != 0
                    ? (ushort)((crc << 1) ^ polynomial)
                    : (ushort)(crc << 1);
            }
        }

        return crc;
    }

    private static int NormalizeBcd(byte value)
    {
        int high = value >> 4 & 0x0F;
        int low = value & 0x0F;

        if (high > 9 || low > 9)
        {
            return value;
        }

        return high * 10 + low;
    }

    private static byte NormalizeJEP106ContinuationCode(byte continuationCode)
    {
        // Drops bit 7, the JEP106 parity bit, leaving the continuation count.
        return (byte)(continuationCode & 0x7F);
    }

    private static string TryGetKnownManufacturerName(byte continuationCount, byte code)
    {
        return JEP106ManufacturerMapping.TryGetName(continuationCount, code, out string name) ? name : string.Empty;
    }
}
