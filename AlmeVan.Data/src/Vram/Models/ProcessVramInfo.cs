namespace AlmeVan.Data.Vram.Models;

/// <summary>
/// One process's use of the adapter. A usage is null when its counter could not be read.
/// </summary>
public sealed class ProcessVramInfo
{
    private const double BytesPerMb = 1024.0 * 1024.0;

    public int ProcessId { get; init; }
    public string ProcessName { get; init; } = string.Empty;
    public ulong? DedicatedUsage { get; init; }
    public ulong? SharedUsage { get; init; }
    public double GpuEnginePercent { get; init; }
    public bool IsKnownLeaker { get; init; }

    public double? DedicatedMb => DedicatedUsage / BytesPerMb;
    public double? SharedMb => SharedUsage / BytesPerMb;

    public double? TotalMb => DedicatedUsage.HasValue || SharedUsage.HasValue
        ? (DedicatedMb ?? 0) + (SharedMb ?? 0)
        : null;
}
