/*
 * Builds an SMBus transport and a controller-access object over one driver device in its
 * constructor; the controller access always exists, so TryGetMemoryControllerAccess always returns
 * true with that same instance.
 */
namespace CyvoMex.Hardware.Memory.Access;

using CyvoMex.Driver.Devices;

public sealed class DriverMemoryHardwareAccess : IMemoryHardwareAccess
{
    private readonly IMemoryControllerAccess _controllerAccess;

    public DriverMemoryHardwareAccess(DriverDevice device)
    {
        if (device == null)
            throw new System.ArgumentNullException(nameof(device));

        SMBus = new DriverMemorySMBusTransport(device);

        _controllerAccess = new DriverMemoryControllerAccess(device);
    }

    public IMemorySMBusTransport SMBus { get; }

    public bool TryGetMemoryControllerAccess(out IMemoryControllerAccess access)
    {
        access = _controllerAccess;
        return true;
    }
}
