/*
 * Names the shared hardware resource a lock guards: CPU, ISA bus, PCI or SMBus.
 */
namespace CyvoMex.Driver.Synchronization
{
    internal enum HardwareAccessLock
    {
        CPU = 0,
        IsaBus = 1,
        Pci = 2,
        SMBus = 3,
    }
}
