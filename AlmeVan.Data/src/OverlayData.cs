/*
 * Picks the busiest processes and names threads for the overlay. OverlayProcessSampler is polled
 * repeatedly. Each Sample call first reads GPU engine utilization from cached performance
 * counters, then compares each process's total processor time with the previous call to get a CPU
 * percentage, and then replaces the stored times. OverlayThreadNames is driven by repeated Track
 * calls. When the target process changes, or a shown thread is unknown, it runs a short kernel
 * trace on a pool thread. That trace fills thread-ID and name maps, which GetName reads
 * concurrently.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing.Session;

namespace AlmeVan.Data;

/// <summary>
/// Топ процессов для оверлея: загрузка CPU по разнице TotalProcessorTime между
/// сэмплами и загрузка GPU по счётчикам "GPU Engine".
/// </summary>
public sealed class OverlayProcessSampler : IDisposable
{
    /// <summary>
    /// Captures the decimal digits after pid_ in a GPU Engine instance name, ignoring case and
    /// taking the first match.
    /// </summary>
    private static readonly Regex PidRegex = new(@"pid_(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>Загрузка и CPU, и GPU — за один проход, чтобы строки оверлея не обновлялись вразнобой.</summary>
    public readonly record struct ProcUsage(string Name, double Cpu, double Gpu);

    /// <summary>
    /// Total processor time per PID from the previous Sample call; a process gets a CPU percentage
    /// only if its PID is here and also read in the current pass.
    /// </summary>
    private readonly Dictionary<int, TimeSpan> _prevCpu = new();
    /// <summary>
    /// Open GPU Engine counters keyed by instance name; RebuildCounters replaces them and Dispose
    /// releases them.
    /// </summary>
    private readonly Dictionary<string, PerformanceCounter> _engineCounters = new();
    /// <summary>
    /// MinValue means no earlier sample, so dt stays 0 and every CPU value is 0.
    /// </summary>
    private DateTime _prevStamp = DateTime.MinValue;
    private DateTime _countersBuilt = DateTime.MinValue;
    private bool _disposed;

    /// <summary>Топ процессов по выбранной метрике; самый первый сэмпл даёт 0 по CPU.</summary>
    public IReadOnlyList<ProcUsage> Sample(int topN, bool sortByGpu)
    {
        // A topN of zero or less is raised to 1.
        if (topN < 1) topN = 1;
        var gpu = SampleGpu();
        var now = DateTime.UtcNow;
        var dt = _prevStamp == DateTime.MinValue ? 0.0 : (now - _prevStamp).TotalSeconds;
        var cores = Environment.ProcessorCount;

        var currentCpu = new Dictionary<int, TimeSpan>(256);
        var all = new List<ProcUsage>(64);
        foreach (var p in Process.GetProcesses())
        {
            int pid = p.Id;
            string? name = null;
            double pct = 0;
            try
            {
                name = p.ProcessName;
                if (pid > 4)
                {
                    var t = p.TotalProcessorTime;
                    currentCpu[pid] = t;
                    // A process first seen in this call reports 0 now, but its time is stored for
                    // the next call.
                    if (dt > 0 && _prevCpu.TryGetValue(pid, out var prev))
                    {
                        var cpuSec = (t - prev).TotalSeconds;
                        // The delta is spread over all logical cores, so 100 means the whole
                        // machine: 1.6 s of CPU over dt = 2 s on 8 cores gives 1.6 / 16 * 100 =
                        // 10.
                        if (cpuSec > 0) pct = cpuSec / (dt * cores) * 100.0;
                    }
                }
            }
            catch { }
            finally { p.Dispose(); }
            // Processes whose name could not be read are dropped, and PIDs of 4 or below never
            // reach the list.
            if (pid <= 4 || string.IsNullOrEmpty(name)) continue;
            // A process without a GPU reading keeps the default 0.
            gpu.TryGetValue(pid, out var g);
            all.Add(new ProcUsage(name, Clamp(pct), Clamp(g)));
        }

        // Последний сэмпл заменяет предыдущие целиком — мёртвые процессы
        // не копятся в словаре.
        _prevCpu.Clear();
        foreach (var kv in currentCpu) _prevCpu[kv.Key] = kv.Value;
        // The stamp of this call starts the next interval, matching the processor times just
        // stored.
        _prevStamp = now;

        // Rows under 0.5 on the chosen metric are dropped, so the result can hold fewer than topN
        // rows or none.
        return all
            .Where(r => (sortByGpu ? r.Gpu : r.Cpu) >= 0.5)
            .OrderByDescending(r => sortByGpu ? r.Gpu : r.Cpu)
            .Take(topN)
            .ToList();
    }

    public void Dispose()
    {
        // Repeated calls return here without disposing counters twice.
        if (_disposed) return;
        _disposed = true;
        foreach (var c in _engineCounters.Values)
        {
            try { c.Dispose(); } catch { }
        }
        _engineCounters.Clear();
    }

    /// <summary>
    /// Bounds both metrics to 0 through 100, since neither the CPU ratio nor the counter values are
    /// capped otherwise.
    /// </summary>
    private static double Clamp(double v) => v < 0 ? 0.0 : (v > 100 ? 100.0 : v);

    /// <summary>Берёт максимум по GPU-движкам процесса.</summary>
    private Dictionary<int, double> SampleGpu()
    {
        // Имя экземпляра: pid_N_luid_*_phys_P_eng_E_engtype_Compute. N — PID процесса,
        // pid_0 это системные движки без процесса.
        var result = new Dictionary<int, double>();
        try
        {
            // Кэшируем инстансы счётчиков и переоткрываем раз в 30с — новые процессы
            // подхватываются, а NextValue больше не делает поиск счётчиков на тик.
            if (_engineCounters.Count == 0 || DateTime.UtcNow - _countersBuilt > TimeSpan.FromSeconds(30))
                RebuildCounters();

            foreach (var (instance, counter) in _engineCounters)
            {
                try
                {
                    int pid = ExtractPid(instance);
                    if (pid <= 4) continue;
                    float v = counter.NextValue();
                    // Zero readings are not stored, so idle processes are absent here and read as
                    // 0 in Sample.
                    if (v <= 0) continue;
                    result.TryGetValue(pid, out var cur);
                    // A process can drive several engines; it keeps the busiest one instead of a
                    // sum, so 40 on one engine and 5 on another give 40.
                    if (v > cur) result[pid] = v;
                }
                catch { }
            }
        }
        catch { }
        return result;
    }

    /// <summary>
    /// Every old counter is disposed before instances are listed again, so exited processes lose
    /// their counters.
    /// </summary>
    private void RebuildCounters()
    {
        foreach (var c in _engineCounters.Values)
        {
            try { c.Dispose(); } catch { }
        }
        _engineCounters.Clear();
        try
        {
            if (!PerformanceCounterCategory.Exists("GPU Engine"))
            {
                _countersBuilt = DateTime.UtcNow;
                return;
            }
            var category = new PerformanceCounterCategory("GPU Engine");
            foreach (var instance in category.GetInstanceNames())
            {
                if (ExtractPid(instance) <= 4) continue;
                try
                {
                    var c = new PerformanceCounter("GPU Engine", "Utilization Percentage", instance);
                    c.NextValue(); // первый сэмпл всегда ноль — прогреваем
                    _engineCounters[instance] = c;
                }
                catch { }
            }
        }
        catch { }
        _countersBuilt = DateTime.UtcNow;
    }

    private static int ExtractPid(string instance)
    {
        var m = PidRegex.Match(instance);
        // Returns -1 when there is no pid_ match or the digits overflow int, and callers skip it
        // like any PID of 4 or below.
        return m.Success && int.TryParse(m.Groups[1].Value, out var pid) ? pid : -1;
    }
}

/// <summary>
/// Имена потоков процесса для разметки оверлея: читаются из ETW-трассы ядра
/// (rundown ThreadDCStart и события ThreadSetName), которая запускается по запросу
/// на короткое время.
/// </summary>
public sealed class OverlayThreadNames : IDisposable
{
    // Rundown считается законченным после ~0.5с тишины, но длится не дольше 10с.
    private static readonly TimeSpan RundownQuiet = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// Upper bound on one trace run if rundown events never go quiet.
    /// </summary>
    private static readonly TimeSpan RundownMax = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Minimum gap between runs requested because a shown thread is missing from _known.
    /// </summary>
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Minimum gap between retries while no thread of the tracked process is known.
    /// </summary>
    private static readonly TimeSpan EmptyRetryInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Thread ID to trimmed name, written by trace callbacks and read by GetName from other
    /// threads.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> _names = new();
    /// <summary>
    /// Thread IDs seen in rundown for the tracked PID, named or not; only the keys matter.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _known = new();
    private readonly object _sync = new();
    /// <summary>
    /// Volatile because trace callbacks compare their captured PID with it to drop events once the
    /// target changes.
    /// </summary>
    private volatile int _pid;
    /// <summary>
    /// Guarded by _sync so that at most one trace session runs at a time.
    /// </summary>
    private bool _running;
    private long _lastRundownTicks;
    private bool _disposed;

    /// <summary>Держать трассу подключённой к <paramref name="pid"/> (0 — снять), передавая видимые сейчас потоки.</summary>
    public void Track(int pid, IEnumerable<int>? shownTids)
    {
        // A new target clears both maps before the PID is published, and starts a run at once
        // unless the new PID is 0.
        if (pid != _pid)
        {
            _names.Clear();
            _known.Clear();
            _pid = pid;
            if (pid != 0) StartRundown();
            return;
        }
        if (pid == 0) return;
        // With nothing known, a run is retried at most once per second; StartRundown ignores the
        // request while a run is active.
        if (_known.IsEmpty)
        {
            if (Stopwatch.GetElapsedTime(_lastRundownTicks) >= EmptyRetryInterval) StartRundown();
            return;
        }
        if (shownTids == null) return;
        // One unknown shown thread is enough to request a refresh, at most once per 10 seconds.
        foreach (var tid in shownTids)
        {
            if (!_known.ContainsKey(tid))
            {
                if (Stopwatch.GetElapsedTime(_lastRundownTicks) >= RefreshInterval) StartRundown();
                return;
            }
        }
    }

    /// <summary>Имя потока или null — неизвестный поток читается без имени.</summary>
    public string? GetName(int tid) => _names.TryGetValue(tid, out var n) ? n : null;

    public void Dispose()
    {
        // Only blocks future runs; a run already active ends on its own timer.
        lock (_sync) _disposed = true;
    }

    private void StartRundown()
    {
        int pid;
        lock (_sync)
        {
            // Refuses while a run is active or after Dispose; the timestamp is set under the lock
            // together with the flag.
            if (_running || _disposed) return;
            _running = true;
            _lastRundownTicks = Stopwatch.GetTimestamp();
            // The PID is captured once so this run's callbacks can tell whether Track has since
            // moved to another process.
            pid = _pid;
        }
        _ = Task.Run(() =>
        {
            TraceEventSession? session = null;
            var prevPriority = Thread.CurrentThread.Priority;
            try
            {
                // Сбор имён — фоновый: срочность кадров его не задерживает.
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                session = new TraceEventSession(
                    "AlmeVanThreadNames",
                    TraceEventSessionOptions.Create)
                { StopOnDispose = true };
                // Enables kernel thread events only; the handlers below use the thread rundown and
                // set-name events.
                session.EnableKernelProvider(KernelTraceEventParser.Keywords.Thread, KernelTraceEventParser.Keywords.None);

                long lastEvent = 0;
                session.Source.Kernel.ThreadDCStart += e =>
                {
                    // Any rundown event, from any process, resets the quiet timer.
                    Interlocked.Exchange(ref lastEvent, Stopwatch.GetTimestamp());
                    // Events from other processes, or arriving after the target changed, are
                    // ignored.
                    if (e.ProcessID != pid || pid != _pid) return;
                    _known[e.ThreadID] = 0;
                    if (!string.IsNullOrWhiteSpace(e.ThreadName))
                        _names[e.ThreadID] = e.ThreadName.Trim();
                };
                // Set-name events do not reset the quiet timer, so only those arriving during the
                // rundown window are seen.
                session.Source.Kernel.ThreadSetName += (ThreadSetNameTraceData e) =>
                {
                    if (e.ProcessID != pid || pid != _pid) return;
                    if (!string.IsNullOrWhiteSpace(e.ThreadName))
                        _names[e.ThreadID] = e.ThreadName.Trim();
                };

                var running = session;
                long started = Stopwatch.GetTimestamp();
                // Polls every 100 ms and stops processing after 500 ms without rundown events or
                // after 10 seconds; quiet needs at least one event, so a run with no events lasts
                // the full 10 seconds.
                _ = Task.Run(async () =>
                {
                    while (true)
                    {
                        await Task.Delay(100).ConfigureAwait(false);
                        var last = Interlocked.Read(ref lastEvent);
                        bool quiet = last != 0
                            && Stopwatch.GetElapsedTime(last) >= RundownQuiet;
                        bool deadline = Stopwatch.GetElapsedTime(started) >= RundownMax;
                        if (quiet || deadline)
                        {
                            try { running.Source.StopProcessing(); }
                            catch { }
                            break;
                        }
                    }
                });
                // Blocks this pool thread until the watchdog calls StopProcessing.
                session.Source.Process();
            }
            catch { }
            finally
            {
                // StopOnDispose makes this stop the kernel session; the priority is then restored
                // for the pool thread, and _running is cleared so a later Track can start another
                // run.
                try { session?.Dispose(); }
                catch { }
                Thread.CurrentThread.Priority = prevPriority;
                lock (_sync) _running = false;
            }
        });
    }
}
