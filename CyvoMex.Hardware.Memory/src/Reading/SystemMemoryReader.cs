/*
 * Takes a snapshot of total and free physical memory and swap or pagefile space. On Windows it
 * calls GlobalMemoryStatusEx, and on Linux it parses a meminfo file whose kB values are converted
 * to bytes. If neither source gives any data, it returns a snapshot whose values are all null,
 * stamped with the current UTC time. Each platform reader catches every exception and reports
 * failure, and treats a snapshot without any data as a failure too.
 */
using System.Globalization;
using CyvoMex.Core.Converters;
using CyvoMex.Core.Converters.Enums;
using CyvoMex.Core.Interop.Windows.Native;
using CyvoMex.Core.Interop.Windows.Structures;
using CyvoMex.Core.Platform;
using CyvoMex.Hardware.Memory.Models;

namespace CyvoMex.Hardware.Memory.Reading;

public sealed class SystemMemoryReader : ISystemMemoryReader
{
    /// <summary>
    /// Reads physical RAM and pagefile state from the operating system.
    /// Windows always uses the native path, non-Windows uses /proc/meminfo only on Linux
    /// </summary>
    public SystemMemorySnapshot Read()
    {
        // A Windows failure still reaches the Linux check, which is false on Windows, so the empty
        // snapshot is returned.
        if (CyvoMex.Core.Platform.OperatingSystem.IsWindows() &&
            TryReadWindows(out var windows))
        {
            return windows;
        }

        if (CyvoMex.Core.Platform.OperatingSystem.IsLinux() &&
            TryReadLinux("/proc/meminfo", out var linux))
        {
            return linux;
        }

        return new SystemMemorySnapshot(
            physicalTotalBytes: null,
            physicalFreeBytes: null,
            virtualTotalBytes: null,
            virtualFreeBytes: null,
            timestampUtc: DateTime.UtcNow);
    }

    /// <summary>
    /// Returns null when the key is missing, so a snapshot can tell an absent counter apart from a
    /// zero one.
    /// </summary>
    internal static ulong? GetMemInfoBytes(Dictionary<string, ulong> values, string key)
    {
        if (!values.TryGetValue(key, out var kB))
        {
            return null;
        }

        return (ulong)DataUnitConverter.ToByte(kB, DataUnit.KB);
    }

    internal static ulong? GetLinuxPhysicalFreeBytes(Dictionary<string, ulong> values)
    {
        // MemAvailable is the kernel's estimate of reclaimable memory and is present since Linux 3.14.
        var available = GetMemInfoBytes(values, "MemAvailable");
        if (available is not null)
        {
            return available;
        }

        // Used only when MemAvailable is absent. The estimate is MemFree + Buffers + Cached +
        // SReclaimable − Shmem. For example, 1000 + 200 + 3000 + 300 − 500 gives 4000 kB before
        // conversion to bytes.
        ulong totalFreeKB = 0;
        var hadAnyComponent = false;

        if (values.TryGetValue("MemFree", out var memFree))
        {
            totalFreeKB += memFree;
            hadAnyComponent = true;
        }

        if (values.TryGetValue("Buffers", out var buffers))
        {
            totalFreeKB += buffers;
            hadAnyComponent = true;
        }

        if (values.TryGetValue("Cached", out var cached))
        {
            totalFreeKB += cached;
            hadAnyComponent = true;
        }

        if (values.TryGetValue("SReclaimable", out var sreclaimable))
        {
            totalFreeKB += sreclaimable;
            hadAnyComponent = true;
        }

        // Shmem counts against Cached but is not actually available (tmpfs).
        if (values.TryGetValue("Shmem", out var shmem) && totalFreeKB >= shmem)
        {
            totalFreeKB -= shmem;
        }

        // Shmem alone does not count, so a file with none of the four components gives null rather
        // than zero.
        if (!hadAnyComponent)
        {
            return null;
        }

        return (ulong)DataUnitConverter.ToByte(totalFreeKB, DataUnit.KB);
    }

    /// <summary>
    /// A line such as "MemTotal:   16318480 kB" becomes the key "MemTotal" with the value 16318480.
    /// Lines with no colon, a leading colon or a value that is not a number are skipped, a
    /// duplicate key keeps its last value, and a null array gives an empty dictionary.
    /// </summary>
    internal static Dictionary<string, ulong> ParseLinuxMemoryInfo(string[] lines)
    {
        var values = new Dictionary<string, ulong>(StringComparer.Ordinal);
        foreach (var line in lines ?? [])
        {
            var colon = line.IndexOf(':');
            if (colon <= 0)
            {
                continue;
            }

            var key = line[..colon];
            var value = line[(colon + 1)..].Trim();
            // Value is followed by a single unit suffix (`kB`) after whitespace.
            var space = value.IndexOf(' ');
            if (space >= 0)
            {
                value = value[..space];
            }

            if (ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                values[key] = number;
            }
        }

        return values;
    }

    /// <summary>
    /// Every exception, including a missing file, gives false. The snapshot is also discarded by
    /// returning false when no counter was found.
    /// </summary>
    internal static bool TryReadLinux(string memoryInfoPath, out SystemMemorySnapshot snapshot)
    {
        snapshot = null!;

        try
        {
            var lines = File.ReadAllLines(memoryInfoPath);
            var values = ParseLinuxMemoryInfo(lines);

            var physicalTotal = GetMemInfoBytes(values, "MemTotal");
            var physicalFree = GetLinuxPhysicalFreeBytes(values);
            var pagefileTotal = GetMemInfoBytes(values, "SwapTotal");
            var pagefileFree = GetMemInfoBytes(values, "SwapFree");

            snapshot = new SystemMemorySnapshot(
                physicalTotal,
                physicalFree,
                pagefileTotal,
                pagefileFree,
                DateTime.UtcNow);
            return snapshot.HasAnyData;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// GlobalMemoryStatusEx fills the structure in place. MemoryStatusEx.Create prepares the
    /// structure passed to it.
    /// </summary>
    private static bool TryReadWindows(out SystemMemorySnapshot snapshot)
    {
        snapshot = null!;

        try
        {
            var status = MemoryStatusEx.Create();
            if (!Kernel32.GlobalMemoryStatusEx(ref status))
            {
                return false;
            }

            snapshot = new SystemMemorySnapshot(
                physicalTotalBytes: status.TotalPhysical,
                physicalFreeBytes: status.AvailablePhysical,
                virtualTotalBytes: status.TotalPageFile,
                virtualFreeBytes: status.AvailablePageFile,
                timestampUtc: DateTime.UtcNow);
            return snapshot.HasAnyData;
        }
        catch
        {
            return false;
        }
    }
}
