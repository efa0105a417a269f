using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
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
    public void AmdProfileGivesMemoryFabricAndControllerClocks()
    {
        // AMD family 0x19 model 0x21; SMN controller 0 active with ratio 12.80; its system
        // management unit at 0:0.0 reports a 125 MHz reference clock at PCI 0x68 and hands over
        // PMT table 0x4C0007 with fabric clock 1600 MHz and controller and memory clocks 1280 MHz.
        var backend = new StandInDevice();
        backend.SetCPUID(0, 0, 0x10, 0x68747541, 0x444D4163, 0x69746E65);
        backend.SetCPUID(1, 0, 0x00A20F10, 0, 0, 0);
        backend.SetAmdSMNValue(0, 0x50DF0, 0);
        backend.SetAmdSMNValue(0, 0x50200, 1280);
        backend.SetAmdPMTConfiguration(0, 0, 0, 0, 0x3B10530, 0x3B1057C, new uint[] { 0x3B109C4 });
        backend.SetHardwareAccessValue(DriverHardwareAccessSpace.PciConfiguration, 0, 0x68, 4, 0x4D4330D4);
        var table = new byte[2816];
        BitConverter.TryWriteBytes(table.AsSpan(896), 1600f);
        BitConverter.TryWriteBytes(table.AsSpan(900), 1280f);
        BitConverter.TryWriteBytes(table.AsSpan(904), 1280f);
        backend.SetAmdPMTTable(0, 0, 0, 0x4C0007, table);
        using var device = new DriverDevice(backend);

        var controller = Assert.Single(new MemoryControllerHardwareProvider(device).DiscoverMemoryControllerHardware());

        var snapshot = controller.Snapshot!;
        Assert.Equal(125e6, snapshot.MemoryReferenceClockHz);
        Assert.Equal(1.6e9, snapshot.MemoryClockHz);
        Assert.Equal(2e9, snapshot.InfinityFabricClockHz);
        Assert.Equal(1.6e9, snapshot.MemoryControllerClockHz);
        Assert.Contains("AMD PMT 0x4C0007", controller.GetReport());
    }

    [Fact]
    public void UnknownProcessorGivesNoController()
    {
        using var device = new DriverDevice(new StandInDevice());

        Assert.Empty(new MemoryControllerHardwareProvider(device).DiscoverMemoryControllerHardware());
    }
}
