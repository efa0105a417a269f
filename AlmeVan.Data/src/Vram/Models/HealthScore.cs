namespace AlmeVan.Data.Vram.Models;

/// <summary>A 0–100 score with the penalties it was built from and the advice text.</summary>
public sealed class HealthScore
{
    public int Score { get; init; }
    public double UsagePenalty { get; init; }
    public double LeakerPenalty { get; init; }
    public double ReservePenalty { get; init; }
    public string Message { get; init; } = string.Empty;
}
