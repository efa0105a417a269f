/*
 * Checks Intel PCH discovery and temperature decoding in ChipsetHardwareProvider. The discovery
 * test builds a sysfs-like folder of PCI devices, each with vendor and device files. It puts a
 * temperature word into the StandInDevice backend at a physical address, then runs
 * DiscoverLinuxHardware over that folder. The theory checks DecodeTemperature directly, one route
 * and raw value at a time.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Hardware.Chipset.Hardware;
using CyvoMex.Hardware.Chipset.Provider;
using CyvoMexDevice;

namespace CyvoMex.Tests.Chipset;

public class ChipsetHardwareProviderTests
{
    /// <summary>
    /// Physical address where the backend holds the PCH temperature word; discovery reads it
    /// through the DriverDevice.
    /// </summary>
    private const ulong PchTemperatureAddress = 0xFE001560;

    [Fact]
    public void LinuxDiscoveryFindsSupportedPchInSysfsAndReadsItsTemperature()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        // Writes vendor and device files the way sysfs does, with a trailing newline, so discovery
        // has to handle it.
        void AddPciDevice(string name, string vendor, string device)
        {
            string folder = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            File.WriteAllText(Path.Combine(folder, "vendor"), vendor + "\n");
            File.WriteAllText(Path.Combine(folder, "device"), device + "\n");
        }

        // Only this entry should survive discovery. 1f.4 is an Intel device with another device
        // ID, 01:00.0 has the same device ID under a different vendor, and 00:00.0 has no ID files
        // at all.
        AddPciDevice("0000:00:1f.0", "0x8086", "0x7a84");
        AddPciDevice("0000:00:1f.4", "0x8086", "0x7a23");
        AddPciDevice("0000:01:00.0", "0x10de", "0x7a84");
        Directory.CreateDirectory(Path.Combine(root, "0000:00:00.0"));
        var backend = new StandInDevice();
        // Valid bit 9 set, 45 °C.
        backend.SetHardwareAccessValue(DriverHardwareAccessSpace.PhysicalMemory, PchTemperatureAddress, 0, 4, 0x22D);
        using var device = new DriverDevice(backend);
        var provider = new ChipsetHardwareProvider(device);

        // Assert.Single shows that just one of the four folders becomes hardware, with its ID
        // built from the uppercase device ID.
        var hardware = Assert.Single(ChipsetHardwareProvider.DiscoverLinuxHardware(root, provider, new Dictionary<string, IntelPchHardware>()));

        Assert.Equal("intel-pch:7A84", hardware.ID);
        Assert.Equal(45d, Assert.Single(hardware.Sensors).Value);

        // Without the valid bit the reading is rejected, and a device without a reading is not kept.
        backend.SetHardwareAccessValue(DriverHardwareAccessSpace.PhysicalMemory, PchTemperatureAddress, 0, 4, 0x02D);
        // The device folders are the same as before; only the temperature word lost bit 9, and now
        // nothing is returned.
        Assert.Empty(ChipsetHardwareProvider.DiscoverLinuxHardware(root, provider, new Dictionary<string, IntelPchHardware>()));
        Directory.Delete(root, true);
    }

    [Theory]
    [InlineData(1, 180u, 40.0)]
    [InlineData(1, 511u, null)]
    [InlineData(2, 0x3F6u, -10.0)]
    [InlineData(3, 0x22Du, null)]
    public void TemperatureDecodingFollowsTheRoute(byte route, uint raw, double? celsius)
    {
        // Routes 1 and 2 give readings, 511 on route 1 gives none, and route 3 gives none even for
        // the raw value the discovery test accepts.
        Assert.Equal(celsius, ChipsetHardwareProvider.DecodeTemperature(new CPUIntelPchTemperaturePacket { Route = route, Raw = raw }));
    }
}
