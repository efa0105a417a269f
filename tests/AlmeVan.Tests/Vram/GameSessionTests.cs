using AlmeVan.Data.Vram.Core;
using static AlmeVan.Tests.Vram.VramFakes;

namespace AlmeVan.Tests.Vram;

public class GameSessionTests
{
    [Fact]
    public void ASessionStartsGrowsAndEndsAndTheFreedMemoryIsReported()
    {
        using var monitor = new GameSessionMonitor();
        var started = new List<GameSession>();
        var ended = new List<GameSession>();
        var cleanups = new List<PostGameCleanupOpportunity>();
        monitor.SessionTracker.SessionStarted += (_, s) => started.Add(s);
        monitor.SessionTracker.SessionEnded += (_, s) => ended.Add(s);
        monitor.CleanupDetector.CleanupOpportunityDetected += (_, e) => cleanups.Add(e);
        var now = DateTime.Now;

        monitor.Update(Info(1500), [Proc(1, "browser", 600)], now);
        Assert.Null(monitor.SessionTracker.CurrentSession);

        monitor.Update(Info(4000), [Proc(1, "browser", 600), Proc(2, "game", 2048)], now.AddSeconds(2));
        var session = Assert.Single(started);
        Assert.Equal("game", session.GameName);
        Assert.Equal(2048, session.PeakVramMb);

        // A busy GPU counts a stutter; the peak follows the game's memory.
        monitor.Update(Info(6000), [Proc(2, "game", 3072, gpu: 95)], now.AddSeconds(4));
        monitor.Update(Info(5500), [Proc(2, "game", 2500, gpu: 50)], now.AddSeconds(6));
        Assert.Equal(3072, session.PeakVramMb);
        Assert.Equal(2500, session.CurrentVramMb);
        Assert.Equal(1, session.StutterCount);

        // The game closes: the session ends and 3000 MB are freed at once.
        monitor.Update(Info(2500), [Proc(1, "browser", 600)], now.AddSeconds(8));
        Assert.Same(session, Assert.Single(ended));
        Assert.False(session.IsActive);
        Assert.Null(monitor.SessionTracker.CurrentSession);
        Assert.Equal(3000, Assert.Single(cleanups).ReleasedMb);
    }

    [Fact]
    public void TheLargestMemoryUserIsTheGameAndANewProcessStartsANewSession()
    {
        var tracker = new GameSessionTracker();
        var ended = 0;
        tracker.SessionEnded += (_, _) => ended++;

        // The GPU fallback only counts without a memory reading; a memory-qualified process wins.
        tracker.Update([Proc(1, "gpuonly", gpu: 60)]);
        Assert.Equal("gpuonly", tracker.CurrentSession?.GameName);
        tracker.Update([Proc(1, "gpuonly", gpu: 60), Proc(2, "small", 1500), Proc(3, "big", 3000), Proc(4, "busy", 500, gpu: 99)]);
        Assert.Equal("big", tracker.CurrentSession?.GameName);
        Assert.Equal(1, ended);
        // Listed after the game, a busier GPU-only process does not take its place.
        tracker.Update([Proc(3, "big", 3000), Proc(1, "gpuonly", gpu: 60)]);
        Assert.Equal("big", tracker.CurrentSession?.GameName);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void CleanupNeedsALargeDropBetweenNeighbouringSamplesAndWaitsOutItsCooldown()
    {
        var detector = new PostGameCleanupDetector();
        var fired = 0;
        detector.CleanupOpportunityDetected += (_, _) => fired++;

        // A slow release never fires; a 2000 MB drop does, once within 30 s.
        foreach (var used in new[] { 8000.0, 7000, 6000, 5000, 3000, 9000, 6000 })
            detector.Update(Info(used));
        Assert.Equal(1, fired);

        detector.Reset();
        detector.Update(Info(3000));
        Assert.Equal(1, fired);
    }
}
