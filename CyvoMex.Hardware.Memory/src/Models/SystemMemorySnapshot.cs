/*
 * Immutable system-wide memory figures at one UTC time: the total and free bytes for physical and
 * for virtual memory, each of which may be missing. The used bytes and load percentages are
 * computed on every read from those four values. The Has flags report whether both the total and
 * the free value are present.
 */
using System;
using CyvoMex.Core.Numerics;

namespace CyvoMex.Hardware.Memory.Models;

public sealed class SystemMemorySnapshot
{
    public SystemMemorySnapshot(
        ulong? physicalTotalBytes,
        ulong? physicalFreeBytes,
        ulong? virtualTotalBytes,
        ulong? virtualFreeBytes,
        DateTime timestampUtc)
    {
        PhysicalTotalBytes = physicalTotalBytes;
        PhysicalFreeBytes = physicalFreeBytes;
        VirtualTotalBytes = virtualTotalBytes;
        VirtualFreeBytes = virtualFreeBytes;
        TimestampUtc = timestampUtc;
    }

    public ulong? PhysicalTotalBytes { get; }
    public ulong? PhysicalFreeBytes { get; }
    /// <summary>
    /// Null when either input is missing.
    /// </summary>
    public ulong? PhysicalUsedBytes => Subtract(PhysicalTotalBytes, PhysicalFreeBytes);
    public double? PhysicalLoadPercent => CalculateLoadPercent(PhysicalTotalBytes, PhysicalUsedBytes);
    public ulong? VirtualTotalBytes { get; }
    public ulong? VirtualFreeBytes { get; }
    public ulong? VirtualUsedBytes => Subtract(VirtualTotalBytes, VirtualFreeBytes);
    public double? VirtualLoadPercent => CalculateLoadPercent(VirtualTotalBytes, VirtualUsedBytes);
    public DateTime TimestampUtc { get; }
    public bool HasPhysicalMemoryData => PhysicalTotalBytes.HasValue &&
                                         PhysicalFreeBytes.HasValue;
    public bool HasVirtualMemoryData => VirtualTotalBytes.HasValue &&
                                        VirtualFreeBytes.HasValue;
    public bool HasAnyData => HasPhysicalMemoryData || HasVirtualMemoryData;

    /// <summary>
    /// Returns null when the total is zero, so there is no division by zero. For example, a total
    /// of 17179869184 bytes with 4294967296 free gives 12884901888 used, which is 75.0 percent, and
    /// the result passes through MathEx.Clamp with bounds 0 and 100.
    /// </summary>
    private static double? CalculateLoadPercent(ulong? totalBytes, ulong? usedBytes)
    {
        if (!totalBytes.HasValue || !usedBytes.HasValue || totalBytes.Value == 0)
        {
            return null;
        }

        return MathEx.Clamp(usedBytes.Value * 100d / totalBytes.Value,
            0d,
            100d);
    }

    /// <summary>
    /// When free exceeds total, the result is 0 instead of an unsigned wrap-around: a total of 8
    /// with 10 free gives 0.
    /// </summary>
    private static ulong? Subtract(ulong? totalBytes, ulong? freeBytes)
        => totalBytes.HasValue && freeBytes.HasValue
            ? totalBytes.Value >= freeBytes.Value
                ? totalBytes.Value - freeBytes.Value
                : 0UL
            : null;
}
