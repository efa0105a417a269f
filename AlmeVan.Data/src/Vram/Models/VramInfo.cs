namespace AlmeVan.Data.Vram.Models;

/// <summary>
/// One reading of an adapter's video memory: the system-wide figures come from the performance
/// counters, the budget and reservation from DXGI. Sizes in MB are binary megabytes.
/// </summary>
public sealed class VramInfo
{
    public string AdapterName { get; init; } = string.Empty;
    public string DriverVersion { get; init; } = string.Empty;
    public double TotalVramMb { get; init; }
    public double SystemUsageMb { get; init; }
    public double SystemSharedMb { get; init; }
    public ulong BudgetBytes { get; init; }
    public ulong AvailableForReservation { get; init; }

    public double FreeVramMb => Math.Max(TotalVramMb - SystemUsageMb, 0);

    /// <summary>Dedicated usage over the card's dedicated memory; 0 when the size is unknown.</summary>
    public double UsageRatio => TotalVramMb > 0 ? SystemUsageMb / TotalVramMb : 0;
}
