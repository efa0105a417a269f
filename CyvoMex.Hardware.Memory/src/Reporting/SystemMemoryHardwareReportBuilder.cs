/*
 * Turns a system memory snapshot into a plain-text block: a "SystemMemory" header, one name/value
 * line for each physical and virtual total, free, used and load figure, then the timestamp. Values
 * are formatted with invariant culture so the output does not vary by locale, and missing values
 * print as "(null)".
 */
using System.Globalization;
using System.Text;

using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reporting;

internal static class SystemMemoryHardwareReportBuilder
{
    public static string Build(SystemMemorySnapshot snapshot)
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine("SystemMemory");

        // A null snapshot still yields the header plus a single "(null)" line instead of throwing.
        if (snapshot is null)
        {
            sb.AppendLine(1, "(null)");
            return sb.ToString();
        }

        sb.AppendLine(1, "PhysicalTotalBytes: " + FormatNullableBytes(snapshot.PhysicalTotalBytes));
        sb.AppendLine(1, "PhysicalFreeBytes: " + FormatNullableBytes(snapshot.PhysicalFreeBytes));
        sb.AppendLine(1, "PhysicalUsedBytes: " + FormatNullableBytes(snapshot.PhysicalUsedBytes));
        sb.AppendLine(1, "PhysicalLoadPercent: " + FormatNullableNumber(snapshot.PhysicalLoadPercent));

        sb.AppendLine(1, "VirtualTotalBytes: " + FormatNullableBytes(snapshot.VirtualTotalBytes));
        sb.AppendLine(1, "VirtualFreeBytes: " + FormatNullableBytes(snapshot.VirtualFreeBytes));
        sb.AppendLine(1, "VirtualUsedBytes: " + FormatNullableBytes(snapshot.VirtualUsedBytes));
        sb.AppendLine(1, "VirtualLoadPercent: " + FormatNullableNumber(snapshot.VirtualLoadPercent));

        sb.AppendLine(1, "TimestampUtc: " + snapshot.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));

        return sb.ToString();
    }

    private static string FormatNullableBytes(ulong? value)
        => StringUtilities.FormatNullableInvariant(value, null, "(null)");

    /// <summary>
    /// Prints up to ten decimals and drops trailing zeros, so 42.50 prints as "42.5" and 60.0 as
    /// "60".
    /// </summary>
    private static string FormatNullableNumber(double? value)
        => StringUtilities.FormatNullableInvariant(value, "0.##########", "(null)");
}
