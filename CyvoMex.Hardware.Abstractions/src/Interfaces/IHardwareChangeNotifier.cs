using CyvoMex.Hardware.Abstractions.Events;

namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// A provider that keeps its current hardware list and tells when hardware is added or removed.
/// </summary>
public interface IHardwareChangeNotifier<T>
    where T : class, IHardware
{
    IReadOnlyList<T> Hardware { get; }

    event EventHandler<HardwareChangedEventArgs<T>>? HardwareChanged;
}
