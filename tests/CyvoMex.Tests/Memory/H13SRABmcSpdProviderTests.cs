/*
 * Tests memory discovery through H13SRABmcSpdProvider. A DDR5 SPD image and its hub thermal
 * registers are seeded only for BMC slot 2. Discovery should return one MemoryHardware. After
 * Refresh, its name, slot name, temperature and high-limit sensor should come from that seeded
 * data.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Hardware.Abstractions.Enums;
using CyvoMex.Hardware.Memory.Hardware;
using CyvoMex.Hardware.Memory.Provider;
using CyvoMexDevice;

namespace CyvoMex.Tests.Memory;

public class H13SRABmcSpdProviderTests
{
    [Fact]
    public void DiscoversTheDDR5ModuleTheBMCAnswersForAndReadsItsHubSensor()
    {
        var backend = new StandInDevice();
        backend.AddBMCSPDImage(2, SPDDecoderTests.Image("ddr5.bin"));
        // The hub in slot 2: thermal sensor present and enabled, high limit 0x0550 (85 °C),
        // temperature 0x0244 (36.25 °C); the other slots answer "data not present".
        backend.SetBMCSPDThermalRegister(2, 0x05, 0x02);
        backend.SetBMCSPDThermalRegister(2, 0x1A, 0x00);
        // Two-byte registers are given low byte first. 0x0550 is 1360 and 1360 / 16 = 85; likewise
        // 0x0244 is 580 and 580 / 16 = 36.25.
        backend.SetBMCSPDThermalRegister(2, 0x1C, 0x50, 0x05);
        backend.SetBMCSPDThermalRegister(2, 0x31, 0x44, 0x02);
        using var device = new DriverDevice(backend);

        // Only slot 2 answers with data, so exactly one module is found.
        var module = Assert.IsType<MemoryHardware>(Assert.Single(new H13SRABmcSpdProvider(device).DiscoverHardware()));
        // Refresh reads the hub registers; sensor values are asserted only after it.
        module.Refresh();

        Assert.Equal("CYVO-DDR5-16G-4800", module.Name);
        // BMC slot 2 is expected to show up as the slot name DIMME1.
        Assert.Equal("DIMME1", module.Snapshot.Location.SlotName);
        Assert.Equal(36.25, module.Sensors.First(sensor => sensor.SensorType == SensorType.Temperature).Value);
        Assert.Equal(85d, module.Sensors.Single(sensor => sensor.Name == "Thermal Sensor High Limit").Value);
    }
}
