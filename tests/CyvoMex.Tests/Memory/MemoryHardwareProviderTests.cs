/*
 * Tests memory-module discovery through MemoryHardwareProvider over an SMBus controller in the
 * StandInDevice backend. Test SPD images sit at chosen addresses, and each address gives one
 * module. Hub, thermal-sensor and PMIC registers are seeded before the DriverDevice wraps the
 * backend. Sensor values are read after Refresh or straight after discovery. A repeat discovery
 * after a device is removed checks that the remaining module objects are reused and that a Removed
 * change is raised.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Abstractions.Events;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Provider;
using CyvoMexDevice;

namespace CyvoMex.Tests.Memory;

public class MemoryHardwareProviderTests
{
    /// <summary>
    /// Registers one I801 controller at index 0 and puts the same image at every address given, so
    /// each address yields one identical module.
    /// </summary>
    internal static StandInDevice CreateBackend(string image, params byte[] addresses)
    {
        var backend = new StandInDevice();
        backend.AddSMBusController(0, SMBusType.I801_Any, 0x8086, 0x7A23, "Intel I801");
        foreach (byte address in addresses)
        {
            // Each address gets its own copy from Image, which reads the file anew.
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
        // The temperature is split low byte then high byte: 0x44 and 0x02 make 0x0244, which is
        // 580 / 16 = 36.25.
        backend.SetSPDHubRegister(0, 0x50, 0x31, 0x44);
        backend.SetSPDHubRegister(0, 0x50, 0x32, 0x02);
        using var device = new DriverDevice(backend);
        var provider = new MemoryHardwareProvider(device);
        var changes = new List<HardwareChangedEventArgs<MemoryHardware>>();
        // The handler is attached before the first discovery so that any change raised at any
        // point is recorded.
        provider.HardwareChanged += (_, change) => changes.Add(change);

        var modules = provider.DiscoverMemoryHardware();

        Assert.Equal(2, modules.Count);
        Assert.All(modules, module => Assert.Equal("CYVO-DDR5-16G-4800", module.Name));
        Assert.Contains(modules[0].Information, information => information.Value == "SK Hynix");
        // Refresh is needed before the temperature sensor holds a value.
        modules[0].Refresh();
        Assert.Equal(36.25, modules[0].Sensors.First(sensor => sensor.SensorType == SensorType.Temperature).Value);
        Assert.Contains("CYVO-DDR5-16G-4800", modules[0].GetReport());

        // Removing 0x51 from the bus makes the next discovery see one module fewer.
        backend.RemoveSMBusDevice(0, 0x51);
        var remaining = Assert.Single(provider.DiscoverMemoryHardware());

        // The surviving module is the same object as before, not a rebuilt one.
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
        // Address 0x52 is slot 2: 0x52 − 0x50 = 2, which matches SlotIndex.
        using var device = new DriverDevice(CreateBackend(image, 0x52));

        var module = Assert.Single(new MemoryHardwareProvider(device).DiscoverMemoryHardware());

        Assert.Equal(partNumber, module.Name);
        Assert.Equal(2, module.Snapshot.Location.SlotIndex);
        Assert.True(module.Snapshot.StaticData.BaseCRCValid);
    }

    [Fact]
    public void DDR4ModuleReadsItsThermalSensorTemperatureAndLimits()
    {
        var backend = CreateBackend("ddr4.bin", 0x52);
        // Slot 2's sensor at 0x1A: high limit 85 °C, low limit 1 °C, critical limit 95 °C, and
        // 45.25 °C with the alarm bit 15 set.
        foreach ((byte register, ushort value) in new (byte, ushort)[] { (2, 0x0550), (3, 0x0010), (4, 0x05F0), (5, 0x82D4) })
        {
            backend.SetThermalSensorRegister(0, 0x1A, register, value);
        }

        using var device = new DriverDevice(backend);

        var module = Assert.Single(new MemoryHardwareProvider(device).DiscoverMemoryHardware());
        module.Refresh();

        // Single throws unless exactly one sensor has that name.
        double? Reading(string name) => module.Sensors.Single(sensor => sensor.Name == name).Value;
        Assert.Equal(45.25, module.Sensors.First(sensor => sensor.SensorType == SensorType.Temperature).Value);
        Assert.Equal(85d, Reading("Thermal Sensor High Limit"));
        Assert.Equal(1d, Reading("Thermal Sensor Low Limit"));
        Assert.Equal(95d, Reading("Thermal Sensor Critical Limit"));
    }

    [Fact]
    public void DDR5ModuleReadsItsPMICRailAndTotalPower()
    {
        var backend = CreateBackend("ddr5.bin", 0x50);
        // Slot 0's first PMIC at 0x48 answers its revision; its ADC readout holds 80 (1.2 V on the
        // rail selected first, VDD) and its total power register 40 (5 W).
        var pmic = new byte[256];
        (pmic[0x3B], pmic[0x31], pmic[0x0C]) = (0x12, 80, 40);
        backend.AddSPDImage(0, 0x48, pmic);
        using var device = new DriverDevice(backend);

        // Refresh is not called, so the PMIC readings are expected to be filled in during
        // discovery.
        var module = Assert.Single(new MemoryHardwareProvider(device).DiscoverMemoryHardware());

        // The voltage is compared to 6 decimal places because a scaled floating-point value may
        // not equal 1.2 exactly.
        Assert.Equal(1.2, module.Sensors.Single(sensor => sensor.Name == "VDD (SWA) Voltage").Value!.Value, 6);
        Assert.Equal(5d, module.Sensors.Single(sensor => sensor.SensorType == SensorType.Power).Value);
    }
}
