/*
 * Checks the score from VramHealthEvaluator.Evaluate. The cases show it starting at 100 and losing
 * penalties for usage, for heavy known leakers and for a low reserve. The message is compared with
 * Loc strings so it matches the current language.
 */
using AlmeVan.Data.Localization;
using AlmeVan.Data.Vram.Core;
using static AlmeVan.Tests.Vram.VramFakes;

namespace AlmeVan.Tests.Vram;

[Collection("Loc")]
public class VramHealthEvaluatorTests
{
    [Fact]
    public void HealthyCardScoresFullMarks()
    {
        // At 20% used, with one known leaker under 200 MB and half the budget still available,
        // nothing is deducted.
        var health = VramHealthEvaluator.Evaluate(Info(2000, 10000, budget: 1000, available: 500), [Proc(1, "chrome", 100, leaker: true)]);

        Assert.Equal(100, health.Score);
        Assert.Equal(Loc.T("Health_Msg_Excellent"), health.Message);
    }

    [Fact]
    public void PenaltiesAddUpFromUsageHeavyLeakersAndReserve()
    {
        // 85% used: 27.5; two known leakers at 200 MB or more: 20; 5% reserve: 10.
        var leakers = new[]
        {
            Proc(1, "discord", 300, leaker: true),
            Proc(2, "obs64", 200, leaker: true),
            Proc(3, "chrome", 150, leaker: true),
            Proc(4, "game", 4000),
        };
        // 100 − 27.5 − 20 − 10 = 42.5, which is expected as a score of 42.
        var health = VramHealthEvaluator.Evaluate(Info(8500, 10000, budget: 1000, available: 50), leakers);

        Assert.Equal(27.5, health.UsagePenalty, 6);
        Assert.Equal(20, health.LeakerPenalty);
        Assert.Equal(10, health.ReservePenalty, 6);
        Assert.Equal(42, health.Score);
        // The message names each counted leaker with its size. At 85% use, near saturation is not
        // yet reported.
        Assert.Contains("discord (300 MB)", health.Message);
        Assert.Contains("obs64 (200 MB)", health.Message);
        Assert.DoesNotContain("chrome", health.Message);
        Assert.DoesNotContain(Loc.T("Health_Msg_NearSaturated"), health.Message);
    }

    [Fact]
    public void PenaltiesAreCappedAndAnUnknownBudgetCostsNothing()
    {
        var leakers = Enumerable.Range(1, 5).Select(i => Proc(i, "p" + i, 500, leaker: true)).ToArray();
        // At 120% use the usage penalty is capped at 55, and five 500 MB leakers cap theirs at 30.
        // A zero budget adds no reserve penalty, which leaves 100 − 55 − 30 = 15.
        var health = VramHealthEvaluator.Evaluate(Info(12000, 10000), leakers);

        Assert.Equal(55, health.UsagePenalty);
        Assert.Equal(30, health.LeakerPenalty);
        Assert.Equal(0, health.ReservePenalty);
        Assert.Equal(15, health.Score);
        Assert.Contains(Loc.T("Health_Msg_NearSaturated"), health.Message);
        Assert.Contains(Loc.T("Health_Msg_TrimRecommended"), health.Message);
    }
}
