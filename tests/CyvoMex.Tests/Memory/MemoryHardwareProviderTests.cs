using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Memory.Access;
using CyvoMex.Hardware.Memory.Enums;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Provider;
using CyvoMexDevice;

namespace CyvoMex.Tests.Memory;

public class MemoryHardwareProviderTests
{
    internal static StandInDevice CreateBackend(string image, params byte[] addresses)
    {
        var backend = new StandInDevice();
        backend.AddSMBusController(0, SMBusType.I801_Any, 0x8086, 0x7A23, "Intel I801");
        foreach (byte address in addresses)
        {
            backend.AddSPDImage(0, address, SPDDecoderTests.Image(image));
        }

        return backend;
    }

    [Fact]
    public void DiscoversTwoDDR5ModulesReadsTheirTemperatureAndReportsOneGoing()
    {
        var backend = CreateBackend("ddr5.bin", 0x50, 0x51);
        // Hub capability: thermal sensor present; temperature register 0x31-0x32 holds 0x0244 (36.25 °C).
        backend.SetSPDHubRegister(0, 0x50, 0x05, 0x02);
        backend.SetSPDHubRegister(0, 0x50, 0x31, 0x44);
        backend.SetSPDHubRegister(0, 0x50, 0x32, 0x02);
        using var device = new DriverDevice(backend);
        var provider = new MemoryHardwareProvider(device);
        var changes = new List<HardwareChangedEventArgs<MemoryHardware>>();
        provider.HardwareChanged += (_, change) => changes.Add(change);

        var modules = provider.DiscoverMemoryHardware();

        Assert.Equal(2, modules.Count);
        Assert.All(modules, module => Assert.Equal("CYVO-DDR5-16G-4800", module.Name));
        Assert.Contains(modules[0].Information, information => information.Value == "SK Hynix");
        modules[0].Refresh();
        Assert.Equal(36.25, modules[0].Sensors.First(sensor => sensor.SensorType == SensorType.Temperature).Value);
        Assert.Contains("CYVO-DDR5-16G-4800", modules[0].GetReport());

        backend.RemoveSMBusDevice(0, 0x51);
        var remaining = Assert.Single(provider.DiscoverMemoryHardware());

        Assert.Same(modules[0], remaining);
        // The first discovery is the silent baseline, so the removal is the only change raised.
        var removed = Assert.Single(changes);
        Assert.Equal(HardwareChangeType.Removed, removed.ChangeType);
        Assert.Same(modules[1], removed.Hardware);
    }

    [Theory]
    [InlineData("ddr3.bin", "CYVO-DDR3-4G-1600")]
    [InlineData("ddr4.bin", "CYVO-DDR4-8G-3200")]
    public void DiscoversDDR3AndDDR4ModulesBehindTheirPagingScheme(string image, string partNumber)
    {
        using var device = new DriverDevice(CreateBackend(image, 0x52));

        var module = Assert.Single(new MemoryHardwareProvider(device).DiscoverMemoryHardware());

        Assert.Equal(partNumber, module.Name);
        Assert.Equal(2, module.Snapshot.Location.SlotIndex);
        Assert.True(module.Snapshot.StaticData.BaseCRCValid);
    }

    [Fact]
    public void BlockReadAtAnSPDAddressSelectsTheDDR4Page()
    {
        using var device = new DriverDevice(CreateBackend("ddr4.bin", 0x50));
        var access = new DriverSMBusAccess(device);

        // Offset 320 lies on page 1; the module manufacturer and serial number start there.
        Assert.True(access.TryReadSMBus(0, 0x50, 320, 32, MemorySMBusAccessKind.BlockRead, MemorySMBusTransferFlags.None, out byte[] data, out _));

        Assert.Equal(SPDDecoderTests.Image("ddr4.bin").Skip(320).Take(32), data);
    }
}
