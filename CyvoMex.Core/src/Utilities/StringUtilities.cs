using System.Globalization;
using System.Text;

namespace CyvoMex.Core.Utilities;

public static class StringUtilities
{
    /// <summary>
    /// "0x" and two upper-case hex digits, e.g. 0x0C.
    /// </summary>
    public static string FormatHex(byte value)
        => "0x" + value.ToString("X2", CultureInfo.InvariantCulture);

    /// <summary>
    /// "0x" and four upper-case hex digits, e.g. 0x1A2B.
    /// </summary>
    public static string FormatHex(ushort value)
        => "0x" + value.ToString("X4", CultureInfo.InvariantCulture);

    /// <summary>
    /// ASCII text of the bytes in range (cut at the array end), with non-printable bytes dropped
    /// and the space or NUL padding of fixed-width fields trimmed.
    /// </summary>
    public static string DecodeASCII(byte[] data, int offset, int length)
    {
        var builder = new StringBuilder(length);
        int end = Math.Min(data.Length, offset + length);
        for (int index = Math.Max(0, offset); index < end; index++)
        {
            if (data[index] >= 0x20 && data[index] < 0x7F)
                builder.Append((char)data[index]);
        }

        return builder.ToString().Trim();
    }

    /// <summary>
    /// Upper-case hex digits of the whole array, without separators.
    /// </summary>
    public static string ToHexString(byte[] data)
        => Convert.ToHexString(data);

    /// <summary>
    /// Upper-case hex pairs of length bytes from offset, joined by the separator.
    /// </summary>
    public static string ToHexString(byte[] data, int offset, int length, string separator)
    {
        return string.Join(separator, data.Skip(offset).Take(length).Select(value => value.ToString("X2", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// The value in the invariant culture with the format (null for the default format), or the
    /// fallback when the value is null.
    /// </summary>
    public static string FormatNullableInvariant<T>(this T? value, string? invariantFormat, string fallback)
        where T : struct, IFormattable
        => value.HasValue ? value.Value.ToString(invariantFormat, CultureInfo.InvariantCulture) : fallback;
}
