/*
 * Gives sensor code byte-level access to a monitoring chip's indexed registers by sending every
 * read and write through a driver lease taken from the shared device host. A 16-bit address is
 * split into a bank (high byte) and a register (low byte) only for the banked and Nuvoton access
 * kinds; other kinds ignore the high byte. Each call takes its own lease and releases it
 * afterwards. After Close, reads give 0xFF and writes do nothing.
 */
using CyvoMex.Driver.Interop.Enums;

namespace LibreHardwareMonitor.KernelDriver.Hawk;

internal sealed class SuperIoRegister : ISuperIoRegister
{
    private readonly uint _chipHandle;
    private readonly DeviceHost _deviceHost;
    private readonly SuperIoRuntimeRegistration _registration;
    /// <summary>
    /// Volatile so that a Close on one thread is seen by reads and writes on other threads without
    /// a lock.
    /// </summary>
    private volatile bool _closed;

    public SuperIoRegister(DeviceHost deviceHost, uint chipHandle, SuperIoRuntimeRegistration registration)
    {
        _deviceHost = deviceHost;
        _chipHandle = chipHandle;
        _registration = registration;
    }

    public byte ReadRegister(ushort address)
    {
        // For example, address 0x04A3 reads bank 0x04, register 0xA3 under banked access, but bank
        // 0, register 0xA3 under any other kind.
        return ReadRegister(GetAddressBank(address), (byte)(address & 0xFF));
    }

    public bool TryReadRegister(ushort address, out byte value)
    {
        return TryReadRegister(GetAddressBank(address), (byte)(address & 0xFF), out value);
    }

    public void WriteRegister(ushort address, byte value)
    {
        switch (_registration.AccessKind)
        {
            case SuperIoRuntimeKind.BankedIndexedIo:
            case SuperIoRuntimeKind.NuvotonEsio:
                WriteRegister((byte)(address >> 8), (byte)(address & 0xFF), value);
                return;
            default:
                WriteRuntimeRegister((byte)(address & 0xFF), value, 0, MainboardChipRegisterAccessFlags.None);
                return;
        }
    }

    public byte ReadRegister(byte bank, byte register)
    {
        // Gives 0xFF when closed, when no lease is free or when the driver read fails; unlike
        // TryReadRegister, driver exceptions are not caught here.
        return TryReadRuntimeRegister(bank, register, out byte value) ? value : (byte)0xFF;
    }

    public bool TryReadRegister(byte bank, byte register, out byte value)
    {
        try
        {
            if (TryReadRuntimeRegister(bank, register, out value))
            {
                return true;
            }
        }
        catch
        {
        }

        value = 0xFF;
        return false;
    }

    public void WriteRegister(byte bank, byte register, byte value)
    {
        WriteRuntimeRegister(register, value, bank, CreateAccessFlags());
    }

    public void Close()
    {
        // Calls already holding a lease finish normally; only later calls are stopped.
        _closed = true;
    }

    public void Dispose()
    {
        Close();
    }

    private byte GetAddressBank(ushort address)
    {
        switch (_registration.AccessKind)
        {
            case SuperIoRuntimeKind.BankedIndexedIo:
            case SuperIoRuntimeKind.NuvotonEsio:
                return (byte)(address >> 8);
            default:
                return 0;
        }
    }

    private bool TryReadRuntimeRegister(byte bank, byte register, out byte value)
    {
        value = 0xFF;
        if (_closed || !_deviceHost.TryAcquire(out DeviceHost.Lease lease))
        {
            return false;
        }

        using (lease)
        {
            // The lease is disposed even if the driver call throws.
            return lease.Driver.TryReadMainboardChipRegister(_chipHandle, MainboardChipRegisterSpace.Runtime, register, bank, CreateAccessFlags(), out value, out _);
        }
    }

    private void WriteRuntimeRegister(byte register, byte value, byte bank, MainboardChipRegisterAccessFlags flags)
    {
        if (_closed || !_deviceHost.TryAcquire(out DeviceHost.Lease lease))
        {
            return;
        }

        using (lease)
        {
            // The driver's success result is ignored, so a failed write goes unreported.
            lease.Driver.TryWriteMainboardChipRegister(_chipHandle, MainboardChipRegisterSpace.Runtime, register, value, bank, flags, out _);
        }
    }

    private MainboardChipRegisterAccessFlags CreateAccessFlags()
    {
        switch (_registration.AccessKind)
        {
            case SuperIoRuntimeKind.BankedIndexedIo:
                return MainboardChipRegisterAccessFlags.UseBank;
            case SuperIoRuntimeKind.NuvotonEsio:
                return MainboardChipRegisterAccessFlags.UseEsioPageMutex;
            default:
                return MainboardChipRegisterAccessFlags.None;
        }
    }
}
