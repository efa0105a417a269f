namespace CyvoMex.Hardware.Abstractions.Interfaces;

/// <summary>
/// Staleness of a sensor kept across refreshes by SensorLifecycleCollection.
/// </summary>
public interface ISensorLifecycleState
{
    bool IsStale { get; }
    double? LastValidValue { get; }
    int StaleAfterMissingValues { get; }
}
