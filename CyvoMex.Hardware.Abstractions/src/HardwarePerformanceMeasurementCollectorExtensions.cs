/*
 * Times an operation only when a collector is available; with a null collector the action simply
 * runs and nothing is recorded.
 */
using System;

namespace CyvoMex.Hardware.Abstractions;

/// <summary>
/// Provides convenience helpers for optional measurement collection.
/// </summary>
public static class HardwarePerformanceMeasurementCollectorExtensions
{
    /// <summary>
    /// Measures the operation when a collector is supplied, otherwise executes it normally.
    /// </summary>
    public static T MeasureOptional<T>(this HardwarePerformanceMeasurementCollector collector, String name, Func<T> action)
    {
        // The null check comes first, so a null action throws even when no collector is given.
        if (action == null)
            throw new ArgumentNullException(nameof(action));
        return collector != null ? collector.Measure(name, action) : action();
    }

    /// <summary>
    /// Measures the operation when a collector is supplied, otherwise executes it normally.
    /// </summary>
    public static void MeasureOptional(this HardwarePerformanceMeasurementCollector collector, String name, Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // Uses the same dispatch as the overload above, written as a branch because there is no
        // value to return.
        if (collector == null)
        {
            action();
        }
        else
        {
            collector.Measure(name, action);
        }
    }
}
