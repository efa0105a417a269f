using AlmeVan.Data.Localization;

namespace AlmeVan.Data.Vram.Models;

public sealed class OverlayImpactReport
{
    public IReadOnlyList<OverlayEntry> Overlays { get; init; } = [];
    public bool HasActiveOverlay => Overlays.Any(o => o.IsActiveOverlay);
    public bool HasWarning => Overlays.Any(o => o.IsHeavy);
}

/// <summary>
/// One overlay program. Its impact label: an injected overlay is "active", with a warning when it
/// holds 500 MB or more; otherwise the memory it holds rates it "high" or "moderate", and without
/// memory readings it is only known to use the GPU.
/// </summary>
public sealed class OverlayEntry
{
    private const double HeavyMb = 500;

    public string OverlayName { get; init; } = string.Empty;
    public string ProcessName { get; init; } = string.Empty;
    public string Tooltip { get; init; } = string.Empty;
    public double DedicatedMb { get; init; }
    public double SharedMb { get; init; }
    public double GpuPercent { get; init; }
    public bool HasVramData { get; init; }
    public bool IsActiveOverlay { get; init; }

    public double TotalMb => DedicatedMb + SharedMb;

    internal bool IsHeavy => HasVramData && TotalMb >= HeavyMb;

    public string ImpactLabel => IsActiveOverlay
        ? Loc.T(IsHeavy ? "Impact_ActiveWarn" : "Impact_Active")
        : !HasVramData ? Loc.T("Impact_GpuActive")
        : Loc.T(IsHeavy ? "Impact_High" : "Impact_Moderate");
}
