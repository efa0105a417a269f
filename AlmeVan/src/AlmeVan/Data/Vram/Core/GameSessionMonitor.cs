/*
 * Bundles the four VRAM analyzers behind one owner and feeds each polling tick to three of them.
 * The session tracker runs first, so the leak detector gets this tick's game PID. The overlay
 * analyzer is exposed but not driven by Update. Dispose resets the leak and cleanup detectors.
 */
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

public sealed class GameSessionMonitor : IDisposable
{
    public VramLeakDetector LeakDetector { get; } = new();
    public OverlayImpactAnalyzer OverlayAnalyzer { get; } = new();
    public GameSessionTracker SessionTracker { get; } = new();
    public PostGameCleanupDetector CleanupDetector { get; } = new();

    public void Update(VramInfo vram, IReadOnlyList<ProcessVramInfo> processes, DateTime timestamp)
    {
        SessionTracker.Update(processes);
        LeakDetector.AddSample(processes, timestamp, SessionTracker.CurrentSession?.GamePid);
        CleanupDetector.Update(vram);
    }

    public void Dispose()
    {
        LeakDetector.Reset();
        CleanupDetector.Reset();
    }
}
