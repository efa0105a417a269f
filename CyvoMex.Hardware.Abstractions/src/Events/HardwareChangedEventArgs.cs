namespace CyvoMex.Hardware.Abstractions.Events;

/// <summary>
/// One hardware object that a discovery pass added or removed.
/// </summary>
public sealed class HardwareChangedEventArgs<T> : EventArgs
{
    public HardwareChangedEventArgs(T hardware, HardwareChangeType changeType)
    {
        Hardware = hardware;
        ChangeType = changeType;
    }

    public T Hardware { get; }

    public HardwareChangeType ChangeType { get; }
}
