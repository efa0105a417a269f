/*
 * Gives hardware providers a shared timing collector. Derived providers wrap operations in
 * MeasurePerformance or add finished measurements, and GetPerformanceMeasurements exposes a copy
 * for diagnostics. TryReuseExistingHardware lets a rediscovery pass keep a still-working hardware
 * object instead of a freshly created device with the same ID.
 */
using System;
using System.Collections.Generic;
using CyvoMex.Core.Logging;
using CyvoMex.Hardware.Abstractions.Interfaces;
using CyvoMex.Hardware.Abstractions.Monitoring;

namespace CyvoMex.Hardware.Abstractions;

/// <summary>
/// Provides a reusable measurement collector for hardware provider diagnostics.
/// </summary>
public abstract class HardwarePerformanceDiagnosticProviderBase : IHardwarePerformanceDiagnosticProvider
{
    /// <summary>
    /// There is one collector per provider instance, and its own lock lets recording and
    /// snapshotting run from several threads.
    /// </summary>
    private readonly HardwarePerformanceMeasurementCollector _performanceMeasurements = new HardwarePerformanceMeasurementCollector();

    /// <summary>
    /// Gets a point-in-time snapshot of recorded performance measurements.
    /// </summary>
    public IReadOnlyList<HardwarePerformanceMeasurement> GetPerformanceMeasurements()
    {
        return _performanceMeasurements.Snapshot();
    }

    /// <summary>
    /// Clears recorded performance measurements.
    /// </summary>
    protected void ClearPerformanceMeasurements()
    {
        _performanceMeasurements.Clear();
    }

    /// <summary>
    /// Adds a single performance measurement.
    /// </summary>
    protected void AddPerformanceMeasurement(HardwarePerformanceMeasurement measurement)
    {
        _performanceMeasurements.Add(measurement);
    }

    /// <summary>
    /// Adds an existing sequence of performance measurements.
    /// </summary>
    protected void AddPerformanceMeasurements(IEnumerable<HardwarePerformanceMeasurement> measurements)
    {
        _performanceMeasurements.AddRange(measurements);
    }

    /// <summary>
    /// Measures the elapsed time of a synchronous operation.
    /// </summary>
    protected T MeasurePerformance<T>(String name, Func<T> action)
    {
        return _performanceMeasurements.Measure(name, action);
    }

    /// <summary>
    /// Measures the elapsed time of a synchronous operation.
    /// </summary>
    protected void MeasurePerformance(String name, Action action)
    {
        _performanceMeasurements.Measure(name, action);
    }

    /// <summary>
    /// Reuses a retained hardware object for a newly discovered device when the retained object is still working.
    /// </summary>
    protected static Boolean TryReuseExistingHardware<TDevice, THardware>(
        ICollection<THardware> hardware,
        ISet<String> hardwareIDs,
        IReadOnlyDictionary<String, THardware> existingByID,
        TDevice device,
        ILogger logger = null)
        where TDevice : class, IHardwareDevice
        where THardware : class, IHardware
    {
        // Returns false and leaves the new device untouched for the caller to use when no retained
        // object has the device's ID or the retained object reports that it should be replaced.
        if (device == null ||
            existingByID == null ||
            !existingByID.TryGetValue(device.ID, out THardware existing) ||
            HardwareRefreshStatusUtilities.ShouldReplace(existing))
        {
            return false;
        }

        // From here on the retained object stands in for the device, so the duplicate device is
        // disposed. The hardware and hardwareIDs arguments must be non-null past this point.
        device.Dispose();
        // The ID set prevents adding the same retained object twice in one pass. The method still
        // returns true either way, because the device has already been disposed.
        if (hardwareIDs.Add(existing.ID))
        {
            hardware.Add(existing);
            logger?.Log(LogLevel.Debug, typeof(THardware).Name, $"Reused existing hardware ID '{existing.ID}' during device rediscovery.");
        }

        return true;
    }
}
