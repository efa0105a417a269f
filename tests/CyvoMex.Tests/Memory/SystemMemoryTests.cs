/*
 * Tests the Linux /proc/meminfo path of the system-memory code. A temporary meminfo file feeds
 * SystemMemoryHardwareProvider through a small reader, and the test checks the sensors and report
 * built from it. Direct calls to the parse and free-memory helpers check the fallback used when
 * MemAvailable is missing.
 */
using CyvoMex.Hardware.Memory.Models;
using CyvoMex.Hardware.Memory.Provider;
using CyvoMex.Hardware.Memory.Reading;

namespace CyvoMex.Tests.Memory;

public class SystemMemoryTests
{
    /// <summary>
    /// Parses the given file instead of the system one and throws IOException if TryReadLinux
    /// cannot read it.
    /// </summary>
    private sealed class MemInfoFileReader(string path) : ISystemMemoryReader
    {
        public SystemMemorySnapshot Read() => SystemMemoryReader.TryReadLinux(path, out var snapshot) ? snapshot : throw new IOException(path);
    }

    private static string WriteMemInfo(params string[] lines)
    {
        // GetTempFileName creates an empty file, which WriteAllLines then overwrites.
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void ProviderReportsPhysicalAndVirtualMemoryFromMemInfo()
    {
        var path = WriteMemInfo("MemTotal:       16000000 kB", "MemFree:         1000000 kB", "MemAvailable:    4000000 kB",
            "SwapTotal:       2000000 kB", "SwapFree:        1000000 kB", "HugePages_Total:       0");
        var provider = new SystemMemoryHardwareProvider(new MemInfoFileReader(path), null);

        var hardware = Assert.Single(provider.DiscoverSystemMemoryHardware());
        double? Value(string id) => hardware.Sensors.Single(sensor => sensor.ID.EndsWith(id, StringComparison.Ordinal)).Value;

        // Meminfo values are in kB, so each is multiplied by 1024 to give bytes.
        Assert.Equal(16000000d * 1024, Value("Physical/Total"));
        // Free uses MemAvailable (4000000), not MemFree. Load is then (16000000 − 4000000) /
        // 16000000 = 75 %.
        Assert.Equal(4000000d * 1024, Value("Physical/Free"));
        Assert.Equal(75d, Value("Physical/Load"));
        // Virtual used matches swap in use: SwapTotal 2000000 − SwapFree 1000000 = 1000000 kB.
        Assert.Equal(1000000d * 1024, Value("Virtual/Used"));
        Assert.Contains("PhysicalLoadPercent: 75", hardware.GetReport());
        File.Delete(path);
    }

    [Fact]
    public void FreeMemoryFallsBackToItsComponentsWithoutMemAvailable()
    {
        // The line with no colon and no kB value is skipped without failing the parse.
        var values = SystemMemoryReader.ParseLinuxMemoryInfo(["MemFree: 1000 kB", "Buffers: 200 kB", "Cached: 3000 kB", "SReclaimable: 300 kB", "Shmem: 500 kB", "bad line"]);

        // With no MemAvailable, free is MemFree + Buffers + Cached + SReclaimable − Shmem, which
        // is 1000 + 200 + 3000 + 300 − 500 = 4000 kB.
        Assert.Equal(4000UL * 1024, SystemMemoryReader.GetLinuxPhysicalFreeBytes(values));
        // When none of the component fields are present, there is no free value at all (null).
        Assert.Null(SystemMemoryReader.GetLinuxPhysicalFreeBytes(SystemMemoryReader.ParseLinuxMemoryInfo(["Shmem: 500 kB"])));
    }
}
