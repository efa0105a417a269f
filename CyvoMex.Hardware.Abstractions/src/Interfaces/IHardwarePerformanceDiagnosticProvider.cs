/*
 * A provider that returns its performance measurements as a read-only list.
 */
namespace CyvoMex.Hardware.Abstractions.Interfaces;

public interface IHardwarePerformanceDiagnosticProvider
{
    IReadOnlyList<HardwarePerformanceMeasurement> GetPerformanceMeasurements();
}
