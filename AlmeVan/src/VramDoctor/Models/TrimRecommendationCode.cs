namespace VramDoctor.Models;

/// <summary>The outcome of a trim analysis (TrimRecommendation.Code).</summary>
public enum TrimRecommendationCode { NothingToTrim, TrimRecommended }
