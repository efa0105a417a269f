namespace VramDoctor.Models;

/// <summary>The structured outcome of a trim analysis (TrimRecommendation.Code).</summary>
public enum TrimRecommendationCode
{
    NothingToTrim,
}
