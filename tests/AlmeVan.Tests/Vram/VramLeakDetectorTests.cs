using AlmeVan.Data.Vram.Core;
using AlmeVan.Data.Vram.Models;
using static AlmeVan.Tests.Vram.VramFakes;

namespace AlmeVan.Tests.Vram;

public class VramLeakDetectorTests
{
    private static readonly DateTime Start = new(2026, 1, 1, 12, 0, 0);

    /// <summary>Feeds one sample every 10 s; at(i) gives the processes of sample i.</summary>
    private static List<VramLeakEvent> Run(int samples, Func<int, ProcessVramInfo[]> at, int? gamePid = null)
    {
        var detector = new VramLeakDetector();
        var events = new List<VramLeakEvent>();
        detector.LeakDetected += (_, e) => events.Add(e);
        for (var i = 0; i < samples; i++)
            detector.AddSample(at(i), Start.AddSeconds(10 * i), gamePid);
        return events;
    }

    [Fact]
    public void SteadilyGrowingProcessIsReportedOnce()
    {
        // +10 MB every 10 s = 60 MB/min, for four minutes.
        var events = Run(25, i => [Proc(7, "leaky", 500 + 10 * i), Proc(8, "calm", 800)]);

        var leak = Assert.Single(events);
        Assert.Equal("leaky", leak.ProcessName);
        Assert.Equal(60, leak.GrowthMbPerMinute, 3);
        Assert.Contains("leaky", leak.Message);
    }

    [Fact]
    public void SteadyOrBriefGrowthIsNotALeak()
    {
        // Flat with jitter, and a growth of 90 MB in total: neither passes the rule.
        Assert.Empty(Run(25, i => [Proc(7, "steady", 800 + (i % 2 == 0 ? 5 : -5)), Proc(8, "small", 500 + (i < 10 ? 10 * i : 90))]));
        // Growing fast, but for under two minutes.
        Assert.Empty(Run(12, i => [Proc(7, "short", 500 + 50 * i)]));
    }

    [Fact]
    public void TheRunningGameIsLeftOut()
    {
        Assert.Empty(Run(25, i => [Proc(7, "game", 2000 + 50 * i)], gamePid: 7));
    }
}
