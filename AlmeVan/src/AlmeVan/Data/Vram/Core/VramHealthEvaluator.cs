/*
 * Turns a VRAM snapshot and a process list into a 0–100 health score by subtracting three capped
 * penalties. It then builds a localized advice message from the rounded score.
 */
using AlmeVan.Data.Localization;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

public static class VramHealthEvaluator
{
    private const ulong LeakerSeverityThreshold = 200 * 1024 * 1024; // 200 MB

    public static HealthScore Evaluate(VramInfo vram, IReadOnlyList<ProcessVramInfo> leakers)
    {
        // Zero at or below 70% usage, rising linearly to 55 at 100%. For example, 85% gives
        // 0.15/0.30×55 = 27.5.
        var usagePenalty = Math.Clamp((vram.UsageRatio - 0.70) / 0.30 * 55, 0, 55);
        // Adds 10 per known leaker holding at least 200 MB dedicated, capped at 30. Null dedicated
        // usage counts as 0 and never qualifies.
        var leakerPenalty = Math.Min(leakers.Count(p => p.IsKnownLeaker && (p.DedicatedUsage ?? 0) >= LeakerSeverityThreshold) * 10.0, 30);
        // With no budget the ratio is taken as 1, which gives no reserve penalty.
        var reserveRatio = vram.BudgetBytes > 0 ? (double)vram.AvailableForReservation / vram.BudgetBytes : 1.0;
        // Zero at 15% or more reservable, rising to 15 at 0%. For example, 5% gives 0.10/0.15×15 =
        // 10.
        var reservePenalty = Math.Clamp((0.15 - reserveRatio) / 0.15 * 15, 0, 15);

        var score = Math.Clamp(100 - (usagePenalty + leakerPenalty + reservePenalty), 0, 100);
        // Math.Round rounds halves to even. For example, penalties 27.5+10+10 leave 52.5, which
        // becomes 52.
        var finalScore = (int)Math.Round(score);

        return new HealthScore
        {
            Score = finalScore,
            UsagePenalty = usagePenalty,
            LeakerPenalty = leakerPenalty,
            ReservePenalty = reservePenalty,
            Message = BuildMessage(finalScore, vram, leakers),
        };
    }

    private static string BuildMessage(int score, VramInfo vram, IReadOnlyList<ProcessVramInfo> leakers)
    {
        var sb = new System.Text.StringBuilder();

        // A score of 80 or more returns only the excellent message, ignoring saturation and
        // leakers.
        if (score >= 80)
        {
            sb.Append(Loc.T("Health_Msg_Excellent"));
            return sb.ToString();
        }

        if (vram.UsageRatio > 0.90)
            sb.AppendLine(Loc.T("Health_Msg_NearSaturated"));

        var offendingLeakers = leakers
            .Where(p => p.IsKnownLeaker && (p.DedicatedUsage ?? 0) >= LeakerSeverityThreshold)
            .Select(p => $"{p.DedicatedMb ?? 0:F0}" is var mb ? $"{p.ProcessName} ({mb} MB)" : string.Empty)
            .ToList();

        if (offendingLeakers.Count > 0)
        {
            sb.AppendLine(Loc.T("Health_Msg_HeavyProcs", string.Join(", ", offendingLeakers)));
            sb.AppendLine(Loc.T("Health_Msg_CloseThem"));
        }

        if (score < 40)
            sb.AppendLine(Loc.T("Health_Msg_TrimRecommended"));

        // Trimming removes the final AppendLine newline. The message is empty when the score is
        // 40–79 and no condition applied.
        return sb.ToString().TrimEnd();
    }
}
