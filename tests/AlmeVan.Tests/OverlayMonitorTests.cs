/*
 * Builds hardware trees in memory and checks that OverlayMonitor reduces them to one snapshot. The
 * test expects the CPU load from the total sensor, the package temperature rather than the cores
 * reading, the highest core clock and the package power. Per-core loads keep their order, and the
 * expected core names lack the "CPU " prefix of the load sensors. Read with no argument picks one
 * GPU on its own, while Read with an argument picks a named one.
 */
using AlmeVan.Data;
using LibreHardwareMonitor.Hardware;

namespace AlmeVan.Tests;

public class OverlayMonitorTests
{
    /// <summary>
    /// Each card gets an Identifier built from its index, so the two GPUs stay distinct. Clock,
    /// power and the 8192 MB total are the same for every card, so only load, temperature and used
    /// memory tell them apart.
    /// </summary>
    private static Hardware Gpu(string name, HardwareType type, int index, float load, float temp, float usedMb) =>
        new(name, type, new Identifier("gpu", index.ToString()),
        [
            new Sensor("GPU Core", SensorType.Load, load),
            new Sensor("GPU Core", SensorType.Temperature, temp),
            new Sensor("GPU Core", SensorType.Clock, 1800),
            new Sensor("GPU Power", SensorType.Power, 210),
            new Sensor("GPU Memory Used", SensorType.SmallData, usedMb),
            new Sensor("GPU Memory Total", SensorType.SmallData, 8192)
        ]);

    [Fact]
    public void ReadFoldsCpuSensorsAndPicksTheBusiestGpu()
    {
        var cpu = new Hardware("Test CPU", HardwareType.Cpu, new Identifier("cpu", "0"),
        [
            new Sensor("CPU Total", SensorType.Load, 42),
            new Sensor("CPU Core #1", SensorType.Load, 30),
            new Sensor("CPU Core #2", SensorType.Load, 54),
            new Sensor("Cores", SensorType.Temperature, 60),
            new Sensor("CPU Package", SensorType.Temperature, 65),
            new Sensor("Core #1", SensorType.Clock, 4200),
            new Sensor("Core #2", SensorType.Clock, 4800),
            new Sensor("CPU Package", SensorType.Power, 88)
        ]);
        var igpu = Gpu("Integrated", HardwareType.GpuIntel, 0, 44, 50, 512);
        // The integrated card leads on load by 44 against 40. That is a 4-point gap, so the test
        // expects the discrete card, with its 2048 MB used, to be the default pick.
        var dgpu = Gpu("Discrete", HardwareType.GpuNvidia, 1, 40, 70, 2048);
        var computer = new Computer(cpu, igpu, dgpu) { IsCpuEnabled = true, IsGpuEnabled = true };
        var monitor = new OverlayMonitor(computer);

        var s = monitor.Read();

        Assert.Equal((42f, 65f, 4800f, 88f), (s.CpuLoad, s.CpuTemp, s.CpuClockMhz, s.CpuPower));
        Assert.Equal([30f, 54f], s.CoreLoads);
        Assert.Equal(["Core #1", "Core #2"], s.CoreNames);
        // Within five points of the integrated card, the discrete one wins.
        Assert.Equal(("Discrete", 40f, 70f, 2048f, 8192f), (s.GpuName, s.GpuLoad, s.GpuTemp, s.VramUsedMb, s.VramTotalMb));
        Assert.Equal(2, s.GpuCount);
        // Passing "integrated" is expected to return the integrated card instead of the default
        // pick.
        Assert.Equal("Integrated", monitor.Read("integrated").GpuName);
        Assert.Equal(2, monitor.DescribeGpus().Count);
    }
}
