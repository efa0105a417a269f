/*
 * Collects present events from every process through one real-time ETW session, and turns the
 * events of the one process picked through ReadFps into frame intervals, a smoothed present rate,
 * a render rate, a latency average and an optional presentation-mode guess. Start runs
 * Source.Process on a pool task, and every callback goes into OnEvent. OnEvent sends DxgKrnl
 * events to OnDxgKrnl and feeds the rest into the RateTrackers, the pending lists and the stat
 * rings. Callers poll the Read*, Get*Stats and Drain* methods. Shared state sits under _lock,
 * _latLock, _modeLock and each RateTracker's own lock. Until ReadFps has set a pid, only the
 * per-process present times used by IsPresenting are kept, and any change of pid throws away
 * everything gathered so far.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Session;

namespace AlmeVan.Data;

/// <summary>
/// Sistem çapındaki present olaylarını ETW ile yakalar:
/// - DXGI / D3D9 present olayları PID başına izlenir; hedef sürecin FPS'i ve kare aralıkları.
/// - PCL-Stats: SimulationStart / PresentEnd işaretleri — render hızı ve gecikme.
/// - İsteğe bağlı Microsoft-Windows-DxgKrnl olaylarıyla sunum modu tespiti.
/// Oyuna enjekte etmez, bellek okumaz.
/// </summary>
public sealed class OverlayFpsMonitor : IDisposable
{
    /// <summary>
    /// After this much quiet, RateTracker.Read and ReadLatencyMs report 0 instead of holding on to
    /// their last value.
    /// </summary>
    private const double EmptyToleranceMs = 1500.0;
    /// <summary>
    /// Bounds the pending lists: once one passes this size, its oldest 2048 entries are dropped, so
    /// a caller that never drains holds at most 4097. It also caps the submit-sequence set in
    /// OnDxgKrnl.
    /// </summary>
    private const int PendingFramesCap = 4096;

    private static readonly Guid DxgiProvider =
        new Guid("CA11C036-0102-4A2D-A6AD-F03CFED5D3C9"); // DXGI

    private static readonly Guid D3D9Provider =
        new Guid("783ACA0A-790E-4D7F-8451-AA850511C6B9"); // D3D9

    // PCL-Stats sağlayıcısı: SimulationStart / PresentEnd işaretleri.
    private static readonly Guid PclProvider =
        new Guid("0D216F06-82A6-4D49-BC4F-8F38AE56EFAB");

    private const int PclSimulationStart = 0; // PCLStatsEvent_SimulationStart
    private const int PclPresentEnd = 5;      // PCLStatsEvent_PresentEnd

    // ---- Sunum modu ETW'si (Microsoft-Windows-DxgKrnl, AKTİF SESSION) -------
    // Yalnız sunum modu takibi istendiğinde aktif oturuma eklenir.
    private static readonly Guid DxgKrnlProvider =
        new Guid("802EC45A-1E99-4B83-9920-87C98277BA9D");

    /// <summary>
    /// OnDxgKrnl switches on these DxgKrnl event IDs; any other ID from that provider is ignored.
    /// </summary>
    private const int EvMmioFlip = 116;
    private const int EvFlip = 168;
    private const int EvPresentHistory = 171;
    private const int EvQueuePacketStart = 178;
    private const int EvPresentHistoryDetailed = 215;
    private const int EvFlipMpo = 252;
    private const int EvMmioFlipMpo = 259;
    private const int EvIndependentFlip = 266;

    /// <summary>
    /// Read without a lock on the event thread. It is also remembered while no session exists, so
    /// that Start turns DxgKrnl on if tracking was asked for earlier.
    /// </summary>
    private volatile bool _wantPresentMode;
    /// <summary>
    /// Tells whether DxgKrnl is enabled on the current session right now. EnableDxgKrnl compares
    /// against it, so repeated requests do nothing.
    /// </summary>
    private bool _presentModeEnabled;
    private readonly object _modeLock = new();
    // İki kayan pencere: önceki + güncel; tamamlanma olayı pencere sınırına
    // denk düştüğünde de gönderim sırası eşleşsin diye ikisine de bakılır.
    private HashSet<ulong> _gameSeq = new();
    private HashSet<ulong> _gameSeqPrev = new();
    /// <summary>
    /// These five counters are the evidence that ReadPresentMode classifies. They are zeroed on
    /// every read, so each read only looks at events since the previous one.
    /// </summary>
    private int _histFlip;            // game'in History olayı: Flip
    private int _histBlt;             //                       BitBlt/diğer
    private int _gameFlips;           // game'in Flip olayları
    private int _doneMpo;             // oyun flip'inin tamamlanışı, MPO-Flip yolu
    private int _doneHw;              // oyun flip'inin tamamlanışı, HW-Independent-Flip
    private PresentMode _lastMode = PresentMode.Unknown;

    /// <summary>
    /// Non-null while a session is running. The processing task clears it when Process returns, and
    /// Dispose clears it as well, so Start can be called again afterwards.
    /// </summary>
    private volatile TraceEventSession? _session;
    /// <summary>
    /// 0 means no target. Only ReadFps changes it, and OnEvent and OnDxgKrnl filter on it.
    /// </summary>
    private volatile int _trackedPid;

    /// <summary>
    /// Count present events and SimulationStart markers of the target between Read calls.
    /// </summary>
    private readonly RateTracker _presents = new();
    private readonly RateTracker _simulations = new();
    private volatile int _presentTid;
    private volatile int _simTid;

    /// <summary>
    /// Guards the pending lists, both stat rings and the previous-timestamp fields.
    /// </summary>
    private readonly object _lock = new();
    // PID age sweep için newest present timestamp (event-space). O(1).
    private readonly ConcurrentDictionary<int, double> _presentByPid = new();
    /// <summary>
    /// Largest present timestamp seen from any process. Ages are measured against it in event time,
    /// not against the wall clock.
    /// </summary>
    private double _newestPresentTs;
    private const double PresentSeenMs = 3000.0;

    // Hedef sürecin gerçek Present aralıkları (DrainFrames ile boşaltılır).
    private readonly List<(double ts, double delta)> _pendingFrames = new(256);
    /// <summary>
    /// -1 means no previous present, so the first present after a reset only sets the baseline and
    /// produces no interval.
    /// </summary>
    private double _prevPresentTs = -1;

    // Rolling stat window — bucket count'lardan DEĞİL, raw delta'lardan
    // average/1%low/0.1%low hesaplanabilsin diye. Sabit cap → bounded memory.
    private readonly (double ts, double delta)[] _statRing = new (double, double)[4096];
    /// <summary>
    /// _statNext is the next slot to write, and the newest entry sits at (_statNext - 1) mod 4096.
    /// _statCount stops growing at the ring length, and from then on old entries are overwritten.
    /// </summary>
    private int _statNext;
    private int _statCount;

    // PCL-Stats SimulationStart aralıkları — render hızı.
    private readonly List<(double ts, double delta)> _pendingSimFrames = new(128);
    /// <summary>
    /// Same baseline and ring scheme as the present path, but for SimulationStart markers, with a
    /// ring of 2048 entries.
    /// </summary>
    private double _prevSimTs = -1;
    private readonly (double ts, double delta)[] _simStatRing = new (double, double)[2048];
    private int _simStatNext;
    private int _simStatCount;

    // SimulationStart → PresentEnd süre EMA'sı (ms). Aynı FrameID bir kez başlar
    // bir kez biter; sözlük sınırlı.
    private readonly object _latLock = new();
    /// <summary>
    /// Maps a FrameID to the timestamp of its SimulationStart until the matching PresentEnd removes
    /// it.
    /// </summary>
    private readonly Dictionary<ulong, double> _latSimStart = new(256);
    /// <summary>
    /// 0 means no sample yet; the first accepted sample replaces it directly.
    /// </summary>
    private double _latencyEma;
    /// <summary>
    /// Stopwatch timestamp of the last accepted latency sample; 0 means none yet.
    /// </summary>
    private long _latLastTicks;

    public void Start()
    {
        // A second Start while a session is alive does nothing.
        if (_session is not null)
            return;

        // Oturuma açılan sağlayıcılar:
        //   - DXGI / D3D9: present olayları
        //   - PCL-Stats: simülasyon / present işaretleri
        // DxgKrnl yalnız sunum modu takibi istenmişse eklenir.
        TraceEventSession? local = null;

        // Creating or enabling an ETW session fails without enough rights, among other causes. Any
        // failure lands in the catch below and leaves _session null.
        try
        {
            // StopOnDispose makes disposing the object stop the ETW session too, so it does not
            // outlive the monitor.
            local = new TraceEventSession(
                "AlmeVanOverlayFps",
                TraceEventSessionOptions.Create)
            {
                StopOnDispose = true,
                BufferSizeMB = 32
            };
            local.EnableProvider(DxgiProvider, TraceEventLevel.Verbose);
            local.EnableProvider(D3D9Provider, TraceEventLevel.Verbose);
            local.EnableProvider(PclProvider, TraceEventLevel.Verbose);
            // Both handlers point at OnEvent so that events reach it whether or not the dynamic
            // parser can decode them.
            local.Source.Dynamic.All += OnEvent;
            local.Source.UnhandledEvents += OnEvent;
            // A fresh session has no DxgKrnl provider yet, so the flag must start false or
            // EnableDxgKrnl would skip enabling it.
            _presentModeEnabled = false;
            if (_wantPresentMode) EnableDxgKrnl(local, true);

            // Published before processing starts so that SetPresentModeTracking, Flush and Dispose
            // can reach the session.
            _session = local;
            // The task keeps its own reference, so its cleanup applies to this session and not to
            // a newer one that a later Start may have stored.
            var running = local;

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    System.Threading.Thread.CurrentThread.Priority =
                        System.Threading.ThreadPriority.BelowNormal;
                    // Blocks until the session stops, through Dispose or StopProcessing, and
                    // delivers every callback on this pool thread.
                    running.Source.Process();
                }
                catch
                {
                    // kapatırken oluşan hata — sessiz geç
                }
                finally
                {
                    // Only clears the field if it still holds this session, so a later session
                    // created by Start is left untouched.
                    if (ReferenceEquals(_session, running))
                        _session = null;
                    try { running.Dispose(); } catch { }
                }
            });
        }
        catch
        {
            try { local?.Dispose(); } catch { }
            _session = null;
        }
    }

    public void Flush()
    {
        try
        {
            // Asks ETW to hand over buffered events now. It does nothing when no session exists,
            // and errors are swallowed.
            _session?.Flush();
        }
        catch
        {
        }
    }

    public List<(double ts, double delta)>? DrainFrames()
    {
        lock (_lock)
        {
            // Returns null instead of an empty list when there is nothing new. Otherwise the
            // caller gets a copy and the list is emptied, so each interval is handed out only
            // once.
            if (_pendingFrames.Count == 0)
                return null;

            var copy = new List<(double, double)>(_pendingFrames);
            _pendingFrames.Clear();
            return copy;
        }
    }

    /// <summary>
    /// windowMs içindeki ham kare aralıklarından istatistik.
    /// `preferRendered == true` → önce PCL-Stats simülasyon aralıklarını dener,
    /// yoksa present aralıklarına düşer.
    /// </summary>
    public FrameStats GetFrameStats(double windowMs, bool preferRendered)
    {
        double[]? deltas;
        lock (_lock)
        {
            // With preferRendered, the simulation ring is used when it gives at least 30 intervals
            // inside the window. Otherwise the present ring is used. The copy is made under the
            // lock, and the statistics are computed outside it on that private array.
            deltas = preferRendered
                ? (Collect(_simStatRing, _simStatNext, _simStatCount, windowMs)
                   ?? Collect(_statRing, _statNext, _statCount, windowMs))
                : Collect(_statRing, _statNext, _statCount, windowMs);
        }
        return ComputeStats(deltas);
    }

    /// <summary>
    /// Present aralıklarından istatistik. groupSize &gt; 1 → ardışık groupSize aralık
    /// gruplanıp ortalaması alınır; groupSize == 1 → raw delta.
    /// </summary>
    public FrameStats GetPresentedStats(double windowMs, int groupSize)
    {
        double[]? deltas;
        lock (_lock)
            deltas = Collect(_statRing, _statNext, _statCount, windowMs);

        // Collect returns the newest interval first, so the leftover tail that is dropped is the
        // oldest. Example: 95 intervals with groupSize 4 give 23 averaged values, and ComputeStats
        // then reports invalid because 23 is under 30.
        if (deltas is not null && groupSize > 1 && deltas.Length >= groupSize)
        {
            int n = deltas.Length / groupSize;
            var grouped = new double[n];
            for (int i = 0; i < n; i++)
            {
                double sum = 0;
                for (int k = 0; k < groupSize; k++)
                    sum += deltas[i * groupSize + k];
                grouped[i] = sum / groupSize;
            }
            deltas = grouped;
        }

        return ComputeStats(deltas);
    }

    private static FrameStats ComputeStats(double[]? deltas)
    {
        // Fewer than 30 intervals gives default: Valid is false and every figure is 0.
        if (deltas is null || deltas.Length < 30)
            return default;

        double sum = 0;
        foreach (var d in deltas) sum += d;
        double mean = sum / deltas.Length;

        // Kararlılık (Smoothness %) — ardışık kare aralıkları arasındaki zıplama.
        // Ardışık farkların RMS'i ortalamaya oranlanır: 100 / (1 + oran);
        // zıplama yoksa 100, büyük zıplamalar yüzdeyi düşürür.
        double diffSum = 0;
        for (int i = 1; i < deltas.Length; i++)
        {
            double d = deltas[i] - deltas[i - 1];
            diffSum += d * d;
        }
        // This is the RMS of successive differences, not a spread around the mean. Example:
        // intervals alternating 10 and 20 ms have mean 15 and RMS 10, so smoothness is 100 / (1 +
        // 10/15) = 60. Steady intervals give 100.
        double stdDev = Math.Sqrt(diffSum / (deltas.Length - 1));
        const double smoothnessLimit = 100.0;
        double smoothness = mean <= 0
            ? 0
            : Math.Clamp(smoothnessLimit / (1 + stdDev / mean), 0, smoothnessLimit);

        // Sorting must come after the smoothness pass, because that pass needs the intervals in
        // arrival order.
        Array.Sort(deltas);
        // The 99th and 99.9th percentile intervals are the slowest frames, and turning them into
        // fps gives the 1% and 0.1% lows. Example: a mean of 16.67 ms gives Avg 60, and a p99 of
        // 33.3 ms gives Low1 30.
        double p99 = Percentile(deltas, 99);
        double p999 = Percentile(deltas, 99.9);
        double avg = mean <= 0 ? 0 : 1000.0 / mean;
        double low1 = p99 <= 0 ? 0 : 1000.0 / p99;
        double low01 = p999 <= 0 ? 0 : 1000.0 / p999;
        return new FrameStats(true, avg, low1, low01, smoothness);
    }

    private static double Percentile(double[] sortedAsc, double p)
    {
        // Rounds the rank over n - 1. Example: n = 100 and p = 99 give 98.01, which rounds to
        // index 98; p = 99.9 gives 98.9, which rounds to 99, the largest value.
        int idx = (int)Math.Round((p / 100.0) * (sortedAsc.Length - 1));
        return sortedAsc[Math.Clamp(idx, 0, sortedAsc.Length - 1)];
    }

    private static double[]? Collect(
        (double ts, double delta)[] ring, int next, int count, double windowMs)
    {
        // Rings with fewer than 30 entries are not read at all.
        if (count < 30)
            return null;

        int cap = ring.Length;
        // En yeni kayıttan geriye doğru, windowMs dışına çıkana kadar toplanır.
        double newest = ring[(next - 1 + cap) % cap].ts;
        var result = new List<double>(count);
        for (int k = 0; k < count; k++)
        {
            // Walks backwards from the newest entry. Entries were written in time order, so the
            // first one older than the window ends the scan. Example: with windowMs 1000 and the
            // newest at 5000, entries down to ts 4000 are kept.
            var e = ring[(next - 1 - k + cap) % cap];
            if (newest - e.ts > windowMs)
                break;
            result.Add(e.delta);
        }

        // The window may still hold fewer than 30 intervals, for example after a long pause; null
        // then lets GetFrameStats fall back to the present ring.
        return result.Count >= 30 ? result.ToArray() : null;
    }

    /// <summary>
    /// PCL-Stats simülasyon aralıklarını DrainFrames ile aynı şekilde boşaltır.
    /// </summary>
    public List<(double ts, double delta)>? DrainSimFrames()
    {
        lock (_lock)
        {
            if (_pendingSimFrames.Count == 0)
                return null;

            var copy = new List<(double, double)>(_pendingSimFrames);
            _pendingSimFrames.Clear();
            return copy;
        }
    }

    /// <summary>
    /// Belirli PID'nin son örnekleme aralığındaki present sayısından FPS üretir.
    /// PID değiştiğinde önceki sürecin tüm birikimi atılır ve 0 döner.
    /// </summary>
    public double ReadFps(int pid, int intervalMs)
    {
        // Passing a new pid resets every tracker, list, ring, latency value and mode evidence, and
        // returns 0 for that call. Callers should pass the same pid on each poll, with intervalMs
        // equal to their polling period, because RateTracker scales its minimum span and smoothing
        // from it.
        if (_trackedPid != pid)
        {
            _trackedPid = pid;
            lock (_lock)
            {
                _pendingFrames.Clear();
                _prevPresentTs = -1;
                _pendingSimFrames.Clear();
                _prevSimTs = -1;
                _statNext = _statCount = 0;
                _simStatNext = _simStatCount = 0;
            }
            _presents.Reset();
            _simulations.Reset();
            _presentTid = 0;
            _simTid = 0;
            lock (_latLock)
            {
                _latSimStart.Clear();
                _latencyEma = 0;
                _latLastTicks = 0;
            }
            lock (_modeLock)
            {
                ResetModeEvidence();
                _lastMode = PresentMode.Unknown;
            }
            return 0;
        }

        return _presents.Read(intervalMs);
    }

    /// <summary>
    /// SimulationStart'tan PresentEnd'e gecikme (ms, EMA). 1.5s'den uzun süredir
    /// veri yoksa 0.
    /// </summary>
    public double ReadLatencyMs()
    {
        lock (_latLock)
        {
            // Returns 0 when no sample has arrived yet or none has come for longer than
            // EmptyToleranceMs.
            if (_latLastTicks == 0
                || Stopwatch.GetElapsedTime(_latLastTicks).TotalMilliseconds > EmptyToleranceMs)
                return 0;
            return _latencyEma;
        }
    }

    /// <summary>
    /// PCL-Stats SimulationStart hızı (render FPS).
    /// </summary>
    public double ReadSimFps(int intervalMs)
    {
        return _simulations.Read(intervalMs);
    }

    private static bool IsPresentEvent(TraceEvent e)
    {
        // For the DXGI provider two event IDs count as presents, and for D3D9 one. Events from
        // every other provider, including PCL and DxgKrnl, are never presents.
        if (e.ProviderGuid == DxgiProvider)
        {
            int id = (int)e.ID;
            return id == 42 || id == 55;
        }

        if (e.ProviderGuid == D3D9Provider)
            return (int)e.ID == 1;

        return false;
    }

    // Her sürecin son present zamanı; kayıt sayısı 64'ü aşınca 3s'den eski
    // kayıtlar atılır.
    private void NotePresent(int processId, double ts)
    {
        // Skips PIDs 0 through 4, which covers the Idle and System processes.
        if (processId <= 4)
            return;

        _presentByPid[processId] = ts;
        if (ts > _newestPresentTs)
            _newestPresentTs = ts;

        // The sweep runs only past 64 entries and measures age from the current event's timestamp.
        // If every entry is recent, nothing is removed and the sweep repeats on each later event.
        if (_presentByPid.Count > 64)
        {
            foreach (var kv in _presentByPid)
            {
                if (ts - kv.Value > PresentSeenMs)
                    _presentByPid.TryRemove(kv.Key, out _);
            }
        }
    }

    /// <summary>
    /// Süreç, görülen en yeni present'e göre son 3s içinde present gönderdi mi?
    /// </summary>
    public bool IsPresenting(int processId)
    {
        if (processId <= 0)
            return false;

        // Age is measured from the newest present of any process. If every process stops
        // presenting, the last ones still read as presenting.
        return _presentByPid.TryGetValue(processId, out var ts)
            && _newestPresentTs - ts <= PresentSeenMs;
    }

    public int PresentThreadId => _presentTid;
    public int SimThreadId => _simTid;

    // ---- Sunum modu ---------------------------------------------------------

    /// <summary>
    /// Aktif session'da Microsoft-Windows-DxgKrnl sağlayıcısını açar/kapatır;
    /// kapatıldığında toplanan kanıt sıfırlanır.
    /// </summary>
    public void SetPresentModeTracking(bool enabled)
    {
        // The flag is set even without a session, so a later Start applies it.
        _wantPresentMode = enabled;
        var s = _session;
        if (s is not null)
            EnableDxgKrnl(s, enabled);
        // Turning tracking off discards the evidence, so turning it on again starts from an empty
        // state.
        if (!enabled)
        {
            lock (_modeLock)
            {
                ResetModeEvidence();
                _lastMode = PresentMode.Unknown;
            }
        }
    }

    /// <summary>
    /// Son okumadan beri toplanan kanıttan sunum modunu sınıflandırır; yeterli
    /// kanıt yoksa son bilinen mod döner.
    /// </summary>
    public PresentMode ReadPresentMode()
    {
        lock (_modeLock)
        {
            // Answers Unknown while tracking is off, without swapping windows or zeroing counters.
            if (!_wantPresentMode) return PresentMode.Unknown;

            // Kanıt eşiği: en az 3 olay.
            if (_histFlip + _histBlt + _gameFlips + _doneMpo + _doneHw >= 3)
            {
                // The order of checks decides ties. Flips with no history give
                // ExclusiveFullscreen. More BitBlt than Flip history gives ComposedCopy. Matched
                // completions then pick MPO before HW, and Flip history alone gives ComposedFlip.
                // Example: histFlip 4 and doneMpo 2 give IndependentFlipMpo. When no branch
                // matches, the previous mode stays.
                if (_gameFlips > 0 && _histFlip + _histBlt == 0)
                    _lastMode = PresentMode.ExclusiveFullscreen;
                else if (_histBlt > _histFlip)
                    _lastMode = PresentMode.ComposedCopy;
                else if (_doneMpo > 0)
                    _lastMode = PresentMode.IndependentFlipMpo;
                else if (_doneHw > 0)
                    _lastMode = PresentMode.IndependentFlip;
                else if (_histFlip > 0)
                    _lastMode = PresentMode.ComposedFlip;
            }

            // Rolling pencere kaydırma: sadece son pencerenin verisi.
            var swap = _gameSeq;
            // The current set becomes the previous one, and the old previous set is emptied and
            // reused. A completion can therefore match a submission from the last interval, but
            // none older.
            _gameSeq = _gameSeqPrev;
            _gameSeqPrev = swap;
            _gameSeq.Clear();
            _histFlip = _histBlt = _gameFlips = _doneMpo = _doneHw = 0;

            return _lastMode;
        }
    }

    /// <summary>
    /// Unknown and any other value map to null.
    /// </summary>
    public static string? Describe(PresentMode mode) => mode switch
    {
        PresentMode.IndependentFlipMpo => "Independent flip (MPO)",
        PresentMode.IndependentFlip => "Independent flip",
        PresentMode.ComposedFlip => "Composed (DWM)",
        PresentMode.ComposedCopy => "Composed (copy)",
        PresentMode.ExclusiveFullscreen => "Exclusive fullscreen",
        _ => null
    };

    public void Dispose()
    {
        // _session is cleared before stopping, so the processing task's finally block sees a
        // different value and leaves the field alone. That task still disposes the same session
        // again, and its errors are swallowed there.
        var local = _session;
        _session = null;
        if (local is not null)
        {
            try
            {
                local.Source?.StopProcessing();
                local.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>Sağlayıcı enable/disable _modeLock altında.</summary>
    private void EnableDxgKrnl(TraceEventSession session, bool enabled)
    {
        lock (_modeLock)
        {
            // Does nothing when the provider is already in the requested state.
            if (enabled == _presentModeEnabled) return;
            try
            {
                if (enabled)
                    session.EnableProvider(
                        DxgKrnlProvider, TraceEventLevel.Verbose, 1UL);
                else
                    session.DisableProvider(DxgKrnlProvider);
                // Set only after the enable or disable call succeeds, so a failed attempt is
                // retried on the next request.
                _presentModeEnabled = enabled;
            }
            catch
            {
                // başarısız — sunum modu Unknown kalır
            }
        }
    }

    /// <summary>
    /// Callers hold _modeLock; Start is the exception, and it does not call this method.
    /// </summary>
    private void ResetModeEvidence()
    {
        _histFlip = _histBlt = _gameFlips = _doneMpo = _doneHw = 0;
        _gameSeq.Clear();
        _gameSeqPrev.Clear();
    }

    /// <summary>
    /// DxgKrnl olayları: oyunun PresentHistory modeli, Flip olayları, QueuePacket
    /// gönderim sıraları ve bu sıralarla eşleşen MMIO/Independent flip tamamlanmaları.
    /// </summary>
    private void OnDxgKrnl(TraceEvent e)
    {
        if (!_wantPresentMode) return;
        int id = (int)e.ID;
        // Taken once, so every check for this event uses the same pid.
        int pid = _trackedPid;
        bool game = pid != 0 && e.ProcessID == pid;
        try
        {
            switch (id)
            {
                case EvPresentHistory or EvPresentHistoryDetailed when game:
                {
                    // A Model of 2 or 7 counts as Flip history; every other value counts as BitBlt
                    // or other.
                    long model = Convert.ToInt64(e.PayloadByName("Model"));
                    lock (_modeLock)
                    {
                        if (model == 2 || model == 7) _histFlip++;
                        else _histBlt++;
                    }
                    break;
                }
                case EvFlip or EvFlipMpo when game:
                {
                    lock (_modeLock) _gameFlips++;
                    break;
                }
                case EvQueuePacketStart when game:
                {
                    // Only packets with a nonzero bPresent are recorded. Their SubmitSequence is
                    // what later completion events are matched against.
                    if (Convert.ToInt64(e.PayloadByName("bPresent")) == 0) break;
                    ulong seq = Convert.ToUInt64(e.PayloadByName("SubmitSequence"));
                    lock (_modeLock)
                    {
                        if (_gameSeq.Count < PendingFramesCap) _gameSeq.Add(seq);
                    }
                    break;
                }
                case EvMmioFlip or EvMmioFlipMpo:
                {
                    // These completions are not filtered by pid; a match against the target's
                    // recorded sequences decides instead. For the MPO event the upper 32 bits of
                    // FlipSubmitSequence are compared; the plain event's value is compared as is.
                    ulong seq = Convert.ToUInt64(e.PayloadByName("FlipSubmitSequence")) >> (id == EvMmioFlipMpo ? 32 : 0);
                    lock (_modeLock)
                    {
                        if (_gameSeq.Contains(seq) || _gameSeqPrev.Contains(seq))
                        {
                            if (id == EvMmioFlipMpo) _doneMpo++;
                            else _doneHw++;
                        }
                    }
                    break;
                }
                case EvIndependentFlip:
                {
                    ulong seq = Convert.ToUInt64(e.PayloadByName("SubmitSequence"));
                    lock (_modeLock)
                    {
                        // IndependentFlip carries a SubmitSequence that is compared unshifted, and
                        // every match counts as HW.
                        if (_gameSeq.Contains(seq) || _gameSeqPrev.Contains(seq)) _doneHw++;
                    }
                    break;
                }
            }
        }
        catch
        {
        }
    }

    private void OnEvent(TraceEvent e)
    {
        if (e.ProviderGuid == DxgKrnlProvider)
        {
            OnDxgKrnl(e);
            return;
        }

        // Present eden tüm süreçler PID'den bağımsız kaydedilir (IsPresenting için).
        if (IsPresentEvent(e))
            NotePresent(e.ProcessID, e.TimeStampRelativeMSec);

        int pid = _trackedPid;
        if (pid == 0 || e.ProcessID != pid)
            return;

        // PCL-Stats: Marker 0 = SimulationStart, 5 = PresentEnd. SimulationStart
        // aralıkları render hızını verir; aynı FrameID'nin iki işareti arasındaki
        // süre gecikmedir.
        if (e.ProviderGuid == PclProvider)
        {
            try
            {
                // PCL provider events whose names do not start with this prefix are ignored.
                if (!e.EventName.StartsWith("PCLStatsEvent", StringComparison.Ordinal))
                    return;

                int marker = Convert.ToInt32(e.PayloadByName("Marker"));
                double ts = e.TimeStampRelativeMSec;
                if (marker == PclSimulationStart)
                {
                    // The rate tracker counts every marker, even one whose interval is rejected
                    // below.
                    _simulations.Add(ts);
                    _simTid = e.ThreadID;

                    lock (_lock)
                    {
                        if (_prevSimTs >= 0)
                        {
                            double delta = ts - _prevSimTs;
                            // Intervals outside 0.1 to 1000 ms are dropped, but _prevSimTs still
                            // moves on. A 2 s pause therefore adds nothing, and the next interval
                            // is measured from the late marker.
                            if (delta > 0.1 && delta < 1000)
                            {
                                _pendingSimFrames.Add((ts, delta));
                                if (_pendingSimFrames.Count > PendingFramesCap)
                                    _pendingSimFrames.RemoveRange(0, 2048);
                                _simStatRing[_simStatNext] = (ts, delta);
                                _simStatNext = (_simStatNext + 1) % _simStatRing.Length;
                                if (_simStatCount < _simStatRing.Length) _simStatCount++;
                            }
                        }
                        _prevSimTs = ts;
                    }

                    // Gecikme için FrameID'nin başlangıç zamanı saklanır.
                    ulong frameId = Convert.ToUInt64(e.PayloadByName("FrameID"));
                    lock (_latLock)
                    {
                        // A repeated FrameID overwrites its start time.
                        _latSimStart[frameId] = ts;
                        // eşleşmeyen kayıtlar birikmesin
                        if (_latSimStart.Count > 512) _latSimStart.Clear();
                    }
                }
                else if (marker == PclPresentEnd)
                {
                    ulong frameId = Convert.ToUInt64(e.PayloadByName("FrameID"));
                    lock (_latLock)
                    {
                        // Removing the entry makes each FrameID give at most one sample. A
                        // PresentEnd with no stored start is ignored.
                        if (_latSimStart.Remove(frameId, out var start))
                        {
                            double ms = ts - start;
                            if (ms > 0 && ms < 1000)
                            {
                                // Example: an EMA of 20 ms and a new 30 ms sample give 0.2 * 30 +
                                // 0.8 * 20 = 22 ms.
                                _latencyEma = _latencyEma <= 0 ? ms : 0.2 * ms + 0.8 * _latencyEma;
                                _latLastTicks = Stopwatch.GetTimestamp();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return;
        }

        if (!IsPresentEvent(e))
            return;

        double t = e.TimeStampRelativeMSec;

        // Every target present is counted for ReadFps, even one whose interval is rejected below.
        _presents.Add(t);
        _presentTid = e.ThreadID;

        lock (_lock)
        {
            if (_prevPresentTs >= 0)
            {
                double delta = t - _prevPresentTs;
                // Same 0.1 to 1000 ms window and baseline rule as the simulation path.
                if (delta > 0.1 && delta < 1000)
                {
                    _pendingFrames.Add((t, delta));
                    if (_pendingFrames.Count > PendingFramesCap)
                        _pendingFrames.RemoveRange(0, 2048);

                    // Ham aralık halkasına yaz.
                    _statRing[_statNext] = (t, delta);
                    _statNext = (_statNext + 1) % _statRing.Length;
                    if (_statCount < _statRing.Length) _statCount++;
                }
            }

            _prevPresentTs = t;
        }
    }

    /// <summary>
    /// A default value means not enough data: Valid is false. Avg, Low1 and Low01 are in frames per
    /// second, and Smoothness ranges from 0 to 100.
    /// </summary>
    public readonly record struct FrameStats(
        bool Valid,
        double Avg,
        double Low1,
        double Low01,
        double Smoothness);

    /// <summary>
    /// Counts timestamps between reads and keeps the smallest and largest. Read turns count and
    /// span into a rate and smooths it with an EMA.
    /// </summary>
    private sealed class RateTracker
    {
        private readonly object _sync = new();
        private int _count;
        private double _minTs;
        private double _maxTs;
        private double _smoothed;
        private long _lastDataTicks;
        /// <summary>
        /// -1 means no earlier batch, so the next Read measures span within its own batch.
        /// </summary>
        private double _lastBatchEndMs = -1;

        public void Add(double ts)
        {
            lock (_sync)
            {
                // The first Add after a Read or Reset starts the minimum and maximum from this
                // timestamp.
                if (_count == 0)
                {
                    _minTs = ts;
                    _maxTs = ts;
                }
                else
                {
                    if (ts < _minTs) _minTs = ts;
                    if (ts > _maxTs) _maxTs = ts;
                }
                _count++;
            }
        }

        public void Reset()
        {
            // Only _count is reset under the lock; the stale minimum and maximum are overwritten
            // by the next Add.
            lock (_sync) _count = 0;
            _lastBatchEndMs = -1;
            _smoothed = 0;
            _lastDataTicks = 0;
        }

        public double Read(int intervalMs)
        {
            int count;
            double minTs, maxTs;
            lock (_sync)
            {
                // Snapshot and reset happen together under the lock, so events added meanwhile
                // count toward the next read.
                count = _count;
                minTs = _minTs;
                maxTs = _maxTs;
                _count = 0;
            }

            if (count == 0)
            {
                // Tolerans: ETW batch'leri arası geçici boş okumalar EWMA'yı 0'a
                // sürüklemesin. 1.5s+ tam sessizlik → 0, geçici boşluk → son değer korunur.
                if (_lastDataTicks != 0
                    && Stopwatch.GetElapsedTime(_lastDataTicks).TotalMilliseconds > EmptyToleranceMs)
                {
                    _smoothed = 0;
                    _lastBatchEndMs = -1;
                }
                return _smoothed;
            }

            _lastDataTicks = Stopwatch.GetTimestamp();

            // İlk okuma: batch span. Sonraki okumalar: önceki batch bitişinden
            // bu batch'in son olayına kadar.
            double span;
            // Example: the previous batch ended at 1000 ms and this one holds 30 events ending at
            // 1500 ms, so the rate is 30 * 1000 / 500 = 60. The other branch also covers a maximum
            // that is not later than the stored end.
            if (_lastBatchEndMs >= 0 && maxTs > _lastBatchEndMs)
            {
                span = maxTs - _lastBatchEndMs;
            }
            else
            {
                span = maxTs - minTs;
                // The span covers count - 1 intervals. Example: 30 events from 0 to 483.3 ms give
                // 29 / 0.4833 s = 60.
                count--; // ilk olay aralığın başlangıcı
            }

            // Stored even if the reading is rejected below. That batch's events are then lost, and
            // the next span starts from here.
            _lastBatchEndMs = maxTs;

            // Example: intervalMs 250 gives 75 ms; 50 clamps to 20 and 2000 clamps to 300.
            double minSpanMs = Math.Clamp(intervalMs * 0.3, 20, 300);
            if (count <= 0 || span < minSpanMs)
                return _smoothed;

            double instant = count * 1000.0 / span;
            // Yumuşatma: interval'a orantılı, 0.15-0.75 arası. Uzun interval = daha sakin.
            double alpha = Math.Clamp(intervalMs / 500.0 * 0.6, 0.15, 0.75);
            _smoothed = _smoothed <= 0
                ? instant
                : alpha * instant + (1 - alpha) * _smoothed;

            return _smoothed;
        }
    }
}
