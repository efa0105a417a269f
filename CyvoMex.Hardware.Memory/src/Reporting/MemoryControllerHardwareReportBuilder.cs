/*
 * Renders a memory controller snapshot as text under a fixed "MemoryController" heading, with one
 * "Name: value" line per field at indent level 1. Numeric fields pass through two overloads that
 * turn null into "(null)", so every line is present whatever the snapshot holds. A null snapshot
 * gives only the heading and one "(null)" line.
 */
using System.Globalization;
using System.Text;
using CyvoMex.Core.Utilities;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reporting;

internal static class MemoryControllerHardwareReportBuilder
{
    public static string Build(MemoryControllerSnapshot? snapshot)
    {
        var sb = new StringBuilder();
        sb.AppendLine("MemoryController");
        if (snapshot is null)
        {
            StringBuilderUtilities.AppendLine(sb, 1, "(null)");
            return sb.ToString();
        }

        StringBuilderUtilities.AppendLine(sb, 1, "MemoryClockHz: " + FormatNullableNumber(snapshot.MemoryClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "MemoryEffectiveClockHz: " + FormatNullableNumber(snapshot.MemoryEffectiveClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "MemoryClockRatio: " + FormatNullableNumber(snapshot.MemoryClockRatio));
        StringBuilderUtilities.AppendLine(sb, 1, "MemoryReferenceClockHz: " + FormatNullableNumber(snapshot.MemoryReferenceClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "MemoryControllerClockHz: " + FormatNullableNumber(snapshot.MemoryControllerClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "MemoryControllerClockRatio: " + FormatNullableNumber(snapshot.MemoryControllerClockRatio));
        StringBuilderUtilities.AppendLine(sb, 1, "MemoryControllerReferenceClockHz: " + FormatNullableNumber(snapshot.MemoryControllerReferenceClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "InfinityFabricClockHz: " + FormatNullableNumber(snapshot.InfinityFabricClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "UncoreClockHz: " + FormatNullableNumber(snapshot.UncoreClockHz));
        StringBuilderUtilities.AppendLine(sb, 1, "GearMode: " + FormatNullableNumber(snapshot.GearMode));
        // Source is concatenated without the "(null)" fallback, so a null value leaves the text
        // after the label empty.
        StringBuilderUtilities.AppendLine(sb, 1, "Source: " + snapshot.Source);
        // The "O" round-trip pattern with invariant culture gives an ISO 8601 timestamp that does
        // not depend on the machine's locale.
        StringBuilderUtilities.AppendLine(sb, 1, "TimestampUtc: " + snapshot.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        return sb.ToString();
    }

    /// <summary>
    /// The custom pattern "0.##########" keeps at most ten decimal places and drops trailing zeros,
    /// so 3200.50 renders as "3200.5" and 3200.0 as "3200".
    /// </summary>
    private static string FormatNullableNumber(double? value)
        => StringUtilities.FormatNullableInvariant(value, invariantFormat: "0.##########", fallback: "(null)");

    /// <summary>
    /// Integers pass no pattern and keep their default whole-number text.
    /// </summary>
    private static string FormatNullableNumber(int? value)
        => StringUtilities.FormatNullableInvariant(value, invariantFormat: null, fallback: "(null)");
}
