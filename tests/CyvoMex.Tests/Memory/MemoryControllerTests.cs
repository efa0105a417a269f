using CyvoMex.Driver.Devices;
using CyvoMex.Hardware.Memory.Provider;
using CyvoMexDevice;

namespace CyvoMex.Tests.Memory;

public class MemoryControllerTests
{
    /// <summary>
    /// An Intel family 6 model 0xA5 processor: 3600 MHz base over platform ratio 36 gives a 100 MHz
    /// bus; MCHBAR 0x5918 holds ratio 16 with the 100 MHz reference; the uncore ratio is 40.
    /// </summary>
    internal static StandInDevice LoadIntelProfile(StandInDevice backend)
    {
        backend.SetCPUID(0, 0, 0x16, 0x756E6547, 0x6C65746E, 0x49656E69);
        backend.SetCPUID(1, 0, 0x000A0655, 0, 0, 0);
        backend.SetCPUID(0x16, 0, 3600, 0, 0, 0);
        backend.SetMSR(0xCE, 0x2400);
        backend.SetMSR(0x621, 0x2800);
        backend.SetIntelMCHBARValue(0, 0, 0, 0x5918, 4, 0x90);
        return backend;
    }

    [Fact]
    public void IntelProfileGivesMemoryAndUncoreClocks()
    {
        using var device = new DriverDevice(LoadIntelProfile(new StandInDevice()));

        var controller = Assert.Single(new MemoryControllerHardwareProvider(device).DiscoverMemoryControllerHardware());

        var snapshot = controller.Snapshot!;
        Assert.Equal(1.6e9, snapshot.MemoryClockHz);
        Assert.Equal(16d, snapshot.MemoryClockRatio);
        Assert.Equal(100e6, snapshot.MemoryReferenceClockHz);
        Assert.Equal(4e9, snapshot.UncoreClockHz);
        Assert.Contains(controller.Sensors, sensor => sensor.Value == 16d);
        Assert.Contains("Intel Comet Lake MCHBAR 0x5918", controller.GetReport());
    }

    [Fact]
    public void UnknownProcessorGivesNoController()
    {
        using var device = new DriverDevice(new StandInDevice());

        Assert.Empty(new MemoryControllerHardwareProvider(device).DiscoverMemoryControllerHardware());
    }
}
