namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// A device behind a hardware object, disposed when it is no longer used.
/// </summary>
public interface IHardwareDevice : IDisposable
{
    string ID { get; }
}
