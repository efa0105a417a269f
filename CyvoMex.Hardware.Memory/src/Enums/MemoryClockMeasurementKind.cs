namespace CyvoMex.Hardware.Memory.Enums;

/// <summary>
/// Represents a processor clock measurement method.
/// </summary>
public enum MemoryClockMeasurementKind
{
    /// <summary>
    /// Measures the invariant CPU timestamp counter against performance counter.
    /// </summary>
    TimestampCounter
}
