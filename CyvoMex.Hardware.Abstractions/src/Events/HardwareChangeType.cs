/*
 * Tells whether HardwareChangedEventArgs reports hardware that was added or removed.
 */
namespace CyvoMex.Hardware.Abstractions.Events;

public enum HardwareChangeType
{
    Added,
    Removed
}
