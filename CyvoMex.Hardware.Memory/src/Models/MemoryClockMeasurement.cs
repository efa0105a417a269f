/*
 * Holds one raw timing sample of start, end and elapsed nanoseconds as unsigned values.
 */
namespace CyvoMex.Hardware.Memory.Models;

/// <summary>
/// Represents a raw high-resolution clock measurement.
/// </summary>
public readonly struct MemoryClockMeasurement
{
    /// <summary>
    /// Initializes a new clock measurement.
    /// </summary>
    /// <param name="timestampStart">The start timestamp.</param>
    /// <param name="timestampEnd">The end timestamp.</param>
    /// <param name="elapsedNanoseconds">The elapsed interval in nanoseconds.</param>
    public MemoryClockMeasurement(
        ulong timestampStart,
        ulong timestampEnd,
        ulong elapsedNanoseconds)
    {
        // The three values are stored as given, with no check that the end is at or after the
        // start, or that the elapsed time equals their difference.
        TimestampStart = timestampStart;
        TimestampEnd = timestampEnd;
        ElapsedNanoseconds = elapsedNanoseconds;
    }

    /// <summary>
    /// Gets the elapsed nanoseconds.
    /// </summary>
    public ulong ElapsedNanoseconds { get; }

    /// <summary>
    /// Gets the end timestamp.
    /// </summary>
    public ulong TimestampEnd { get; }

    /// <summary>
    /// Gets the start timestamp.
    /// </summary>
    public ulong TimestampStart { get; }
}
