/*
 * Thread-safe list of timings. Measure runs an operation under a stopwatch and records the result,
 * Add and AddRange record ready-made measurements, Clear empties the list and Snapshot copies it
 * out. All access to the list goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CyvoMex.Hardware.Abstractions;

/// <summary>
/// Collects diagnostic timings for provider and driver operations.
/// </summary>
public sealed class HardwarePerformanceMeasurementCollector
{
    private readonly List<HardwarePerformanceMeasurement> _measurements = new List<HardwarePerformanceMeasurement>();
    private readonly Object _syncRoot = new Object();

    /// <summary>
    /// Clears every recorded measurement.
    /// </summary>
    public void Clear()
    {
        lock (_syncRoot)
        {
            _measurements.Clear();
        }
    }

    /// <summary>
    /// Records a measurement.
    /// </summary>
    public void Add(HardwarePerformanceMeasurement measurement)
    {
        if (measurement == null)
            throw new ArgumentNullException(nameof(measurement));

        lock (_syncRoot)
        {
            _measurements.Add(measurement);
        }
    }

    /// <summary>
    /// Records every non-null measurement in an existing sequence.
    /// </summary>
    public void AddRange(IEnumerable<HardwarePerformanceMeasurement> measurements)
    {
        if (measurements == null)
            return;

        // Items are added one at a time under separate locks, so a concurrent Snapshot can see
        // only part of the sequence.
        foreach (HardwarePerformanceMeasurement measurement in measurements)
        {
            if (measurement != null)
                Add(measurement);
        }
    }

    /// <summary>
    /// Gets a stable copy of all recorded measurements.
    /// </summary>
    public IReadOnlyList<HardwarePerformanceMeasurement> Snapshot()
    {
        lock (_syncRoot)
        {
            // Returns an array copy, so later records and clears never change a snapshot the
            // caller already holds.
            return _measurements.ToArray();
        }
    }

    /// <summary>
    /// Measures a synchronous operation that returns a value.
    /// </summary>
    public T Measure<T>(String name, Func<T> action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // The action runs outside the lock, so a slow hardware call does not block other threads
        // from recording.
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            return action();
        }
        finally
        {
            // The timing is recorded even when the action throws, and the action's exception then
            // propagates. A blank name is only rejected here, after the action has already run,
            // and its ArgumentException takes the place of any exception from the action.
            stopwatch.Stop();
            Add(new HardwarePerformanceMeasurement(name, stopwatch.Elapsed));
        }
    }

    /// <summary>
    /// Measures a synchronous operation that does not return a value.
    /// </summary>
    public void Measure(String name, Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // Follows the same timing and exception rules as the value-returning overload.
        Stopwatch stopwatch = Stopwatch.StartNew();
        try
        {
            action();
        }
        finally
        {
            stopwatch.Stop();
            Add(new HardwarePerformanceMeasurement(name, stopwatch.Elapsed));
        }
    }
}
