/*
 * How a chip's runtime registers are reached: plain indexed I/O, indexed I/O with a bank select,
 * or Nuvoton eSIO with its page mutex.
 */
namespace LibreHardwareMonitor.KernelDriver.Hawk;

public enum SuperIoRuntimeKind
{
    IndexedIo,
    BankedIndexedIo,
    NuvotonEsio,
}

public sealed class SuperIoRuntimeRegistration
{
    public SuperIoRuntimeRegistration(SuperIoRuntimeKind accessKind)
    {
        AccessKind = accessKind;
    }

    public SuperIoRuntimeKind AccessKind { get; }
}
