namespace VramDoctor.Core;

/// <summary>
/// Bundle of stats captured during a trim pass.
/// </summary>
internal readonly record struct TrimStats(
    int  ProcessCount,
    bool DwmFlushed);
