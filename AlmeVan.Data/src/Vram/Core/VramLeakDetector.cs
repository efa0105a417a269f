using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

/// <summary>
/// Watches each process's dedicated video memory over the last five minutes. A process is
/// reported once when, over at least two minutes, it grew by 100 MB or more at 10 MB/min or more,
/// and rose or held at 80% of the steps (a steady climb, not one jump back and forth). It is
/// reported again only after it stopped growing. The running game is left out: a game loads its
/// assets as it goes.
/// </summary>
public sealed class VramLeakDetector
{
    private static readonly TimeSpan Window = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan MinSpan = TimeSpan.FromMinutes(2);
    private const double MinGrowthMb = 100;
    private const double MinGrowthMbPerMinute = 10;
    private const double MinRisingShare = 0.8;

    private readonly Dictionary<int, List<(DateTime Time, double Mb)>> _history = new();
    private readonly HashSet<int> _reported = new();

    public event EventHandler<VramLeakEvent>? LeakDetected;

    public void AddSample(IReadOnlyList<ProcessVramInfo> processes, DateTime timestamp, int? gamePid)
    {
        var seen = new HashSet<int>();
        foreach (var p in processes)
        {
            if (p.ProcessId == gamePid || p.DedicatedMb is not double mb) continue;
            seen.Add(p.ProcessId);
            if (!_history.TryGetValue(p.ProcessId, out var samples))
                _history[p.ProcessId] = samples = new();
            samples.Add((timestamp, mb));
            samples.RemoveAll(s => timestamp - s.Time > Window);
            Evaluate(p, samples);
        }

        // A process that left the list (ended, or fell under the analyzer's floor) starts over.
        foreach (var pid in _history.Keys.Where(pid => !seen.Contains(pid)).ToList())
        {
            _history.Remove(pid);
            _reported.Remove(pid);
        }
    }

    private void Evaluate(ProcessVramInfo p, List<(DateTime Time, double Mb)> samples)
    {
        var first = samples[0];
        var last = samples[^1];
        var growth = last.Mb - first.Mb;
        if (growth <= 0)
        {
            _reported.Remove(p.ProcessId);
            return;
        }

        var span = last.Time - first.Time;
        if (span < MinSpan) return;
        var rate = growth / span.TotalMinutes;
        var rising = 0;
        for (var i = 1; i < samples.Count; i++)
            if (samples[i].Mb >= samples[i - 1].Mb) rising++;

        if (growth < MinGrowthMb || rate < MinGrowthMbPerMinute || rising < MinRisingShare * (samples.Count - 1))
            return;
        if (!_reported.Add(p.ProcessId)) return;

        LeakDetected?.Invoke(this, new VramLeakEvent
        {
            ProcessId = p.ProcessId,
            ProcessName = p.ProcessName,
            GrowthMbPerMinute = rate,
            CurrentMb = last.Mb,
        });
    }

    public void Reset()
    {
        _history.Clear();
        _reported.Clear();
    }
}
