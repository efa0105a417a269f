namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// Hardware that knows whether its last refresh worked; a failed one is replaced on rediscovery.
/// </summary>
public interface IHardwareRefreshStatus
{
    bool LastRefreshSucceeded { get; }
}
