/*
 * Immutable record of one named timing in whole milliseconds, built either from a measured
 * TimeSpan or from a millisecond count.
 */
using System;
using System.Globalization;
using CyvoMex.Core.Extensions;

namespace CyvoMex.Hardware.Abstractions;

/// <summary>
/// Describes one provider or driver operation measured for diagnostics.
/// </summary>
public sealed class HardwarePerformanceMeasurement
{
    /// <summary>
    /// Creates a measurement from a stopwatch duration.
    /// </summary>
    public HardwarePerformanceMeasurement(String name, TimeSpan duration)
        : this(name, duration.ToDurationMilliseconds())
    {
    }

    /// <summary>
    /// Creates a measurement from a duration in whole milliseconds.
    /// </summary>
    public HardwarePerformanceMeasurement(String name, Int64 durationMilliseconds)
    {
        // A null or whitespace name throws, so every recorded measurement carries a usable label.
        Name = String.IsNullOrWhiteSpace(name) ?
            throw new ArgumentException("The measurement name must not be empty.", nameof(name)) :
            name;
        // Negative durations are clamped, so -5 is stored as 0.
        DurationMilliseconds = Math.Max(0, durationMilliseconds);
    }

    /// <summary>
    /// Gets the stable measurement name.
    /// </summary>
    public String Name { get; }

    /// <summary>
    /// Gets the measured duration in whole milliseconds.
    /// </summary>
    public Int64 DurationMilliseconds { get; }

    /// <summary>
    /// Returns a compact log representation.
    /// </summary>
    public override String ToString()
    {
        // Prints the name and the bare millisecond count with no unit, for example "Refresh: 12",
        // using the invariant culture.
        return $"{Name}: {DurationMilliseconds.ToString(CultureInfo.InvariantCulture)}";
    }
}
