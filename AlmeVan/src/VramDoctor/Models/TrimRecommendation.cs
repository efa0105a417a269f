namespace VramDoctor.Models;

/// <summary>
/// Outcome of a trim analysis. Pure data — no behaviour, no UI, no I/O.
/// </summary>
/// <param name="ShouldTrim">Whether a trim pass is recommended.</param>
/// <param name="Reason">Human-readable explanation.</param>
/// <param name="Code">Structured outcome discriminator. UI / automation should bind to
/// this and NOT match on <paramref name="Reason"/> strings, which may be localised.</param>
/// <param name="EstimatedFreeMb">Rough estimate of the memory a trim would free.</param>
public readonly record struct TrimRecommendation(
    bool                   ShouldTrim,
    string                 Reason,
    TrimRecommendationCode Code,
    double                 EstimatedFreeMb)
{
    /// <summary>
    /// Pre-scan placeholder so the Reason line isn't blank while the analysis runs.
    /// </summary>
    public static TrimRecommendation Initial { get; }
        = new(false, "Analyse en cours…", TrimRecommendationCode.NothingToTrim, 0);
}
