/*
 * Tests SuperIoRegister reads and writes through a DeviceHost onto a mainboard chip that the
 * StandInDevice backend holds. A banked runtime splits the 16-bit address into bank (high byte)
 * and register (low byte). A plain indexed runtime always uses bank 0. Once the register is
 * closed, or the host is disposed, reads give 0xFF and TryReadRegister fails. The last test checks
 * chip-name lookup from the raw ID.
 */
using CyvoMex.Driver.Devices;
using CyvoMex.Driver.Interop.Enums;
using CyvoMex.Driver.Interop.Structures;
using CyvoMex.Driver.Mainboard;
using CyvoMexDevice;
using LibreHardwareMonitor.KernelDriver.Hawk;

namespace CyvoMex.Tests.Driver;

public class SuperIoRegisterTests
{
    /// <summary>
    /// The same handle is used to register the chip in the backend and to open each
    /// SuperIoRegister.
    /// </summary>
    private const uint ChipHandle = 7;

    /// <summary>
    /// Returns the backend so a test can seed and inspect chip registers. The caller owns the host
    /// and disposes it.
    /// </summary>
    private static (StandInDevice Backend, DeviceHost Host) CreateHost()
    {
        var backend = new StandInDevice();
        backend.AddMainboardChip(new MainboardChipInfo { Vendor = MainboardChipVendor.NuvotonWinbond, ChipHandle = ChipHandle });
        return (backend, new DeviceHost(new DriverDevice(backend)));
    }

    [Fact]
    public void BankedRegistersAreReadAndWrittenByBankAndRegister()
    {
        var (backend, host) = CreateHost();
        using var hostLifetime = host;
        backend.SetMainboardChipRegister(ChipHandle, MainboardChipRegisterSpace.Runtime, 4, 0xA3, 0x5A);
        using var register = new SuperIoRegister(host, ChipHandle, new SuperIoRuntimeRegistration(SuperIoRuntimeKind.BankedIndexedIo));

        // 0x04A3 splits into bank 4, register 0xA3, which is where 0x5A was seeded.
        Assert.Equal(0x5A, register.ReadRegister(0x04A3));
        register.WriteRegister(0x0212, 0x33);
        // The write to 0x0212 lands in bank 2, register 0x12.
        Assert.Equal((byte)0x33, backend.GetMainboardChipRegister(ChipHandle, MainboardChipRegisterSpace.Runtime, 2, 0x12));

        register.Close();
        // After Close, ReadRegister returns 0xFF instead of throwing, and the Try form reports
        // failure.
        Assert.Equal(0xFF, register.ReadRegister(0x04A3));
        Assert.False(register.TryReadRegister(0x04A3, out _));
    }

    [Fact]
    public void PlainRegistersIgnoreTheAddressHighByte()
    {
        var (backend, host) = CreateHost();
        using var hostLifetime = host;
        backend.SetMainboardChipRegister(ChipHandle, MainboardChipRegisterSpace.Runtime, 0, 0xA3, 0x21);
        using var register = new SuperIoRegister(host, ChipHandle, new SuperIoRuntimeRegistration(SuperIoRuntimeKind.IndexedIo));

        // 0x04A3 reads bank 0, register 0xA3; the high byte 0x04 is dropped.
        Assert.True(register.TryReadRegister(0x04A3, out byte value));
        Assert.Equal(0x21, value);
        register.WriteRegister(0x0512, 0x44);
        // Likewise the write to 0x0512 lands in bank 0, register 0x12.
        Assert.Equal((byte)0x44, backend.GetMainboardChipRegister(ChipHandle, MainboardChipRegisterSpace.Runtime, 0, 0x12));
    }

    [Fact]
    public void DisposedHostHandsOutNoLease()
    {
        var (_, host) = CreateHost();
        // The host is disposed before the register is created, so the register can never get a
        // lease.
        host.Dispose();
        using var register = new SuperIoRegister(host, ChipHandle, new SuperIoRuntimeRegistration(SuperIoRuntimeKind.BankedIndexedIo));

        Assert.False(register.TryReadRegister(0x0010, out byte value));
        Assert.Equal(0xFF, value);
    }

    [Fact]
    public void ChipNamesResolveFromTheRawIdentification()
    {
        var ite = MainboardChipNameResolver.Resolve(new MainboardChipInfo { Vendor = MainboardChipVendor.Ite, RawChipID = 0x86200300 });
        Assert.Equal(("ITE", "IT8620E-BX"), (ite.VendorName, ite.ChipName));

        // A raw ID that no model matches resolves to Unknown. Its name carries the raw ID as eight
        // uppercase hex digits.
        var unknown = MainboardChipNameResolver.Resolve(new MainboardChipInfo { Vendor = MainboardChipVendor.Ite, RawChipID = 0x00AB1200 });
        Assert.Equal(MainboardChipModel.Unknown, unknown.Chip);
        Assert.Equal("Unknown mainboard chip 0x00AB1200", unknown.ChipName);
    }
}
