namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// A provider whose hardware can come and go, so its caller discovers again from time to time.
/// </summary>
public interface IPeriodicHardwareRediscoveryProvider
{
    IReadOnlyList<IHardware> RediscoverHardware();
}
