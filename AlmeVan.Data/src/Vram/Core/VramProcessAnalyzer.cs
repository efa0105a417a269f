using System.Diagnostics;
using System.Text.RegularExpressions;
using AlmeVan.Data.Vram.Interop;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.Core;

/// <summary>
/// Lists the processes that use the adapter, from the "GPU Process Memory" and "GPU Engine"
/// performance counters: every process with at least 1 MB of video memory or 5% GPU, largest
/// dedicated user first. Engine utilisation is a rate, so it is computed between two calls and is
/// 0 on the first one.
/// </summary>
public sealed class VramProcessAnalyzer : IDisposable
{
    private const string MemoryCategory = "GPU Process Memory";
    private const string EngineCategory = "GPU Engine";
    private const ulong MinVramBytes = 1024 * 1024;
    private const double MinGpuPercent = 5;

    private static readonly Regex PidRegex = new(@"^pid_(\d+)_", RegexOptions.Compiled);
    private static readonly Regex EngTypeRegex = new(@"engtype_(.*)$", RegexOptions.Compiled);

    /// <summary>Overlays, browsers and capture tools known to hold a lot of video memory.</summary>
    private static readonly HashSet<string> KnownLeakers = new(StringComparer.OrdinalIgnoreCase)
    {
        "discord", "steamwebhelper", "chrome", "msedge", "msedgewebview2", "firefox", "opera", "brave",
        "obs64", "obs32", "nvcontainer", "gamebar", "spotify", "slack", "teams", "ms-teams",
    };

    private Dictionary<string, CounterSample> _lastEngineSamples = new();

    public IReadOnlyList<ProcessVramInfo> GetHeavyProcesses(VramInfo info, LUID? luid)
    {
        var (dedicated, shared) = ReadMemory(luid);
        var gpu = ReadEngines(luid);

        var result = new List<ProcessVramInfo>();
        foreach (var pid in dedicated.Keys.Union(shared.Keys).Union(gpu.Keys))
        {
            ulong? ded = dedicated.TryGetValue(pid, out var d) ? d : null;
            ulong? sha = shared.TryGetValue(pid, out var s) ? s : null;
            var percent = gpu.GetValueOrDefault(pid);
            if ((ded ?? 0) + (sha ?? 0) < MinVramBytes && percent < MinGpuPercent) continue;
            var name = ProcessName(pid);
            if (name is null) continue;
            result.Add(new ProcessVramInfo
            {
                ProcessId = pid,
                ProcessName = name,
                DedicatedUsage = ded,
                SharedUsage = sha,
                GpuEnginePercent = percent,
                IsKnownLeaker = KnownLeakers.Contains(name),
            });
        }
        return result
            .OrderByDescending(p => p.DedicatedUsage ?? 0)
            .ThenByDescending(p => p.GpuEnginePercent)
            .ToList();
    }

    private static string? ProcessName(int pid)
    {
        try
        {
            using var proc = Process.GetProcessById(pid);
            return proc.ProcessName;
        }
        catch
        {
            // The process ended since the counters were read.
            return null;
        }
    }

    private static bool Matches(string instance, LUID? luid) =>
        !luid.HasValue || GpuAdapters.InstanceMatchesLuid(instance, luid.Value);

    private static bool TryPid(string instance, out int pid)
    {
        var m = PidRegex.Match(instance);
        pid = 0;
        return m.Success && int.TryParse(m.Groups[1].Value, out pid);
    }

    /// <summary>Dedicated and shared bytes per process id, summed over the process's instances on the adapter.</summary>
    private static (Dictionary<int, ulong> Dedicated, Dictionary<int, ulong> Shared) ReadMemory(LUID? luid)
    {
        var dedicated = new Dictionary<int, ulong>();
        var shared = new Dictionary<int, ulong>();
        try
        {
            if (!PerformanceCounterCategory.Exists(MemoryCategory)) return (dedicated, shared);
            var data = new PerformanceCounterCategory(MemoryCategory).ReadCategory();
            Sum(data["Dedicated Usage"], dedicated);
            Sum(data["Shared Usage"], shared);
        }
        catch { }
        return (dedicated, shared);

        void Sum(InstanceDataCollection? counter, Dictionary<int, ulong> into)
        {
            if (counter is null) return;
            foreach (InstanceData inst in counter.Values)
            {
                if (!Matches(inst.InstanceName, luid) || !TryPid(inst.InstanceName, out var pid) || inst.RawValue <= 0) continue;
                into[pid] = into.GetValueOrDefault(pid) + (ulong)inst.RawValue;
            }
        }
    }

    /// <summary>
    /// GPU percent per process id: the engines of one type are added up, and the busiest type
    /// counts, as Task Manager shows it.
    /// </summary>
    private Dictionary<int, double> ReadEngines(LUID? luid)
    {
        var perType = new Dictionary<(int Pid, string Type), double>();
        var samples = new Dictionary<string, CounterSample>();
        try
        {
            if (PerformanceCounterCategory.Exists(EngineCategory)
                && new PerformanceCounterCategory(EngineCategory).ReadCategory()["Utilization Percentage"] is { } data)
            {
                foreach (InstanceData inst in data.Values)
                {
                    var name = inst.InstanceName;
                    if (!Matches(name, luid) || !TryPid(name, out var pid)) continue;
                    samples[name] = inst.Sample;
                    if (!_lastEngineSamples.TryGetValue(name, out var last)) continue;
                    var type = EngTypeRegex.Match(name).Groups[1].Value;
                    perType[(pid, type)] = perType.GetValueOrDefault((pid, type)) + CounterSample.Calculate(last, inst.Sample);
                }
            }
        }
        catch { }
        _lastEngineSamples = samples;

        var result = new Dictionary<int, double>();
        foreach (var ((pid, _), value) in perType)
            result[pid] = Math.Min(Math.Max(result.GetValueOrDefault(pid), value), 100);
        return result;
    }

    public void Dispose() => _lastEngineSamples = new();
}
