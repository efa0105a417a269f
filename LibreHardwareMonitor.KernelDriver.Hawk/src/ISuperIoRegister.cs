/*
 * Byte access to a monitoring chip's runtime registers, by 16-bit address or by bank and
 * register. Close stops further access.
 */
namespace LibreHardwareMonitor.KernelDriver.Hawk;

public interface ISuperIoRegister : IDisposable
{
    byte ReadRegister(ushort address);

    bool TryReadRegister(ushort address, out byte value);

    void WriteRegister(ushort address, byte value);

    byte ReadRegister(byte bank, byte register);

    bool TryReadRegister(byte bank, byte register, out byte value);

    void WriteRegister(byte bank, byte register, byte value);

    void Close();
}
