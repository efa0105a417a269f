/*
 * Runs a kernel trace session on a worker thread and assigns each DPC, timer DPC, threaded DPC and
 * interrupt event to the loaded module whose address range holds its routine. Main first fills the
 * module list from a system snapshot, then subscribes the image-load and kernel handlers, then
 * blocks in StartProcessing. Image loads replace module entries and empty the routine cache.
 * Kernel events skip a two-second warmup and update per-category live maxima; unless the lite
 * constructor was used, they also update per-driver counts, duration stats and threshold records.
 * The UI reads results through SnapshotLiveStats and GetEventStats, which join these dictionaries
 * by driver, event type and module offset, and Main clears the accumulated state when processing
 * ends.
 */
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using AlmeVan.Data.Models;
using AlmeVan.Data.Services;

namespace AlmeVan.Data
{
    /// <summary>
    /// Main is meant to run on one background thread while UI code calls the snapshot accessors;
    /// Dispose stops the session before it disposes the trace service.
    /// </summary>
    public sealed class DpcMonitor : IDisposable
    {
        /// <summary>
        /// Owns the trace session: Main subscribes to its events and blocks in its StartProcessing,
        /// and StopProcessing and Dispose tear it down.
        /// </summary>
        private readonly TraceEventSessionService _traceSessionService;

        // Core State

        // Cache for routine-address -> module name mappings
        private readonly ConcurrentDictionary<ulong, string> _routineToDriverCache = new();

        // Store ImageLoad events & kernel modules
        private readonly ConcurrentBag<ModuleInfo> _loadedModules = new();
        /// <summary>
        /// The driver name is not part of this key, so GetEventStats finds a threshold record by
        /// event type and module offset alone; each record holds the latest duration plus warning
        /// and critical tallies.
        /// </summary>
        private readonly ConcurrentDictionary<(string eventType, ulong offset), EventInfo> _thresholdEvents = new();

        // For summary stats: gather event counts & max durations per (driver, eventType)
        private readonly ConcurrentDictionary<(string driver, string eventType, ulong offset, ulong routine, string version), int> _driverEventCounts = new();
        /// <summary>
        /// Keyed by the first three parts of the count key, so count rows that differ only in
        /// routine address or version share one DurationStats.
        /// </summary>
        private readonly ConcurrentDictionary<(string driver, string eventType, ulong offset), DurationStats> _driverEventDurations = new();

        /// <summary>
        /// Gets one EventInfo per event at or above its warning threshold, in arrival order, each
        /// tagged with its event type; exposed as ThresholdEvents2.
        /// </summary>
        private readonly List<EventInfo> _thresholdEvents2 = new();

        // Lite mode — skip expensive _driverEventCounts, _driverEventDurations, _thresholdEvents telemetry
        private readonly bool _lite;

        /// <summary>
        /// Full mode: _lite stays false, so every event also feeds the per-driver dictionaries and
        /// both threshold collections.
        /// </summary>
        public DpcMonitor()
        {
            _traceSessionService = new TraceEventSessionService();
        }

        /// <param name="sessionName">ETW session name to use. Pass a unique name when running alongside another DpcMonitor.</param>
        public DpcMonitor(string sessionName)
        {
            _traceSessionService = new TraceEventSessionService(sessionName);
            // Lite mode: only the per-category live stats are updated, so GetEventStats returns an
            // empty list and ThresholdEvents2 never grows for this instance.
            _lite = true;
        }

        /// <summary>
        /// Subscribes to ETW events and blocks the calling thread until StopProcessing() is called.
        /// Run on a background thread; all stat accessors are safe to call concurrently from the UI thread.
        /// </summary>
        public void Main()
        {
            // Reset so warmup counts from the first event we actually process.
            _warmupAnchor = DateTime.MinValue;
            // Warmup is measured from the first kernel event's own timestamp, not from wall-clock
            // time, so clearing the anchor restarts the two-second window for each run.
            _warmupComplete = false;

            // Set before the blocking call and cleared in finally only if it still points here, so
            // an older monitor that exits later does not clear a newer one's registration.
            ActiveInstance = this;

            // Modules must be present before the handlers attach; otherwise early events from
            // drivers that are already loaded would resolve to Unknown and be dropped.
            LoadInitialDrivers();

            _traceSessionService.ImageLoadEvent += OnImageLoad;
            _traceSessionService.KernelEvent += OnKernelAll;

            // Every five seconds the routine cache is emptied, so each address is looked up again
            // against the current module list; the timer is disposed when Main returns.
            using var cacheTimer = new Timer(_ => _routineToDriverCache.Clear(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));

            try
            {
                _traceSessionService.StartProcessing(); // blocks until StopProcessing() is called
            }
            catch (Exception)
            {
                // Session disposed externally while we were still listening.
                // Swallow so the worker thread exits cleanly instead of corrupting the parent
                // process via an unhandled background-thread exception.
            }
            finally
            {
                if (ActiveInstance == this)
                    ActiveInstance = null;

                // Clear all accumulated state so a future Main() call starts fresh.
                _routineToDriverCache.Clear();
                // Clearing the module bag here means the next Main has to take a fresh snapshot in
                // LoadInitialDrivers.
                _loadedModules.Clear();
                _thresholdEvents.Clear();
                _driverEventCounts.Clear();
                _driverEventDurations.Clear();
                _liveStats.Clear();
            }
        }

        // Hot-path stats: reported directly from ETW event handler — no ConcurrentDictionary, no string keys
        private sealed class CategoryLiveStat
        {
            /// <summary>
            /// One lock guards all four fields, so a snapshot never pairs an interval max from one
            /// report with a count from another.
            /// </summary>
            private readonly object  _lock = new();
            private double           _intervalMax;
            private double           _allTimeMax;
            private string           _maxDriver;
            private long             _intervalCount;

            /// <summary>
            /// Example: reports of 40 µs from A and then 120 µs from B give interval max 120 and
            /// count 2, and, if the peak was below 120, peak 120 with driver B.
            /// </summary>
            public void Report(double micros, string driver)
            {
                lock (_lock)
                {
                    _intervalCount++;
                    if (micros > _intervalMax) _intervalMax = micros;
                    // The driver changes only when the all-time peak rises, so it always names the
                    // source of the peak, not of the interval max.
                    if (micros > _allTimeMax) { _allTimeMax = micros; _maxDriver = driver; }
                }
            }

            // Resets interval max (for rolling Max column) but keeps all-time max (Peak column).
            public (double current, double peak, string driver, long count) Snapshot()
            {
                lock (_lock)
                {
                    // The tuple copies the values before the interval fields are zeroed, so the
                    // caller receives the finished interval; the peak and its driver are never
                    // reset.
                    var r = (_intervalMax, _allTimeMax, _maxDriver, _intervalCount);
                    _intervalMax = 0;
                    _intervalCount = 0;
                    return r;
                }
            }
        }

        // EventType → live stats; created once per category on first ETW event hit
        private readonly ConcurrentDictionary<string, CategoryLiveStat> _liveStats = new();

        // Populated on each SnapshotLiveStats() call
        public List<LiveCategoryStat> LatestLiveStats { get; private set; }

        // ---------------------------------------------------------
        // Public Accessors
        // ---------------------------------------------------------
        public List<LiveCategoryStat> SnapshotLiveStats()
        {
            // Each category's Snapshot resets its interval, so a second call made right after the
            // first returns zero Current and Count for every category.
            var results = new List<LiveCategoryStat>(_liveStats.Count);
            foreach (var kvp in _liveStats)
            {
                // The second tuple element is the all-time peak, which becomes Max; the interval
                // max becomes Current.
                var (current, max, driver, count) = kvp.Value.Snapshot();
                results.Add(new LiveCategoryStat { EventType = kvp.Key, Current = current, Max = max, Driver = driver, Count = count });
            }
            // The property gets a new list on each call rather than an edited one, so a reader
            // holding the previous list keeps a consistent copy.
            LatestLiveStats = results;
            return results;
        }

        /// <summary>
        /// Builds one row per count key and joins it with that key's duration stats and threshold
        /// record; when no match exists, those columns stay 0, so Duration, CriticalCount and
        /// WarningCount are 0 for routines that never reached a warning threshold.
        /// </summary>
        public List<EventStatModel> GetEventStats()
        {
            // BaseAddress comes from a module with the row's driver name. When a threshold record
            // exists, that module must also contain the record's routine; failing that, the base
            // is routine minus offset. For example, routine 0xFFFFF80012345678 with offset 0x5678
            // gives 0xFFFFF80012340000. A missing routine gives 0.
            var result = _driverEventCounts
                .Select(kv => new
                {
                    kv.Key.driver,
                    kv.Key.eventType,
                    kv.Key.offset,
                    kv.Key.routine,
                    kv.Key.version,
                    count = kv.Value,
                    durStats   = _driverEventDurations.TryGetValue((kv.Key.driver, kv.Key.eventType, kv.Key.offset),              out var ds) ? ds : null,
                    eventInfo  = _thresholdEvents.TryGetValue((kv.Key.eventType, kv.Key.offset), out var ei) ? ei : null
                })
                .Select(e => new EventStatModel
                {
                    Driver          = e.driver,
                    EventType       = e.eventType,
                    Offset          = e.offset,
                    Duration        = e.eventInfo?.Duration ?? 0,
                    CurrentDuration = e.durStats?.Current ?? 0,
                    AvgDuration     = e.durStats?.Avg    ?? 0,
                    MaxDuration     = e.durStats?.Max    ?? 0,
                    Routine         = e.routine,
                    Version         = e.version ?? "N/A",
                    BaseAddress     = e.eventInfo == null
                        ? _loadedModules.FirstOrDefault(m => m.ModuleName == e.driver)?.BaseAddress ?? 0
                        : (_loadedModules.FirstOrDefault(m => m.ModuleName == e.driver && m.ContainsAddress(e.eventInfo.Routine)) is { } m2
                            ? m2.BaseAddress
                            : (e.eventInfo.Routine != 0 ? e.eventInfo.Routine - e.eventInfo.Offset : 0UL)),
                    CriticalCount   = e.eventInfo?.CriticalCount ?? 0,
                    WarningCount    = e.eventInfo?.WarningCount  ?? 0,
                    TotalCount      = e.count
                })
                .OrderBy(e => e.Driver)
                .ThenBy(e => e.Offset)
                .ToList();

            // The list is a new copy sorted by driver name and then by offset, so each driver's
            // routines sit together.
            return result;
        }

        /// <summary>
        /// Returns the same bag that LoadInitialDrivers and OnImageLoad modify, not a copy;
        /// OnImageLoad locks on this bag while it rebuilds it.
        /// </summary>
        public ConcurrentBag<ModuleInfo> LoadedModules => _loadedModules;
        /// <summary>
        /// Returns the internal list itself, not a copy; readers lock on it, as the trace thread
        /// does while it adds.
        /// </summary>
        public List<EventInfo> ThresholdEvents2 => _thresholdEvents2;

        // Raised after a module is added
        public event EventHandler ModulesUpdated;

        // Raised the first time real (non-warmup) events are processed
        public event EventHandler WarmupCompleted;

        // Ignore events during the first 2 seconds of warmup — kernel replays historical events from session start which gives false max flags
        private static readonly TimeSpan WarmupPeriod = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Read and written only by OnKernelAll and by Main's reset; once true, no later event is
        /// checked against the warmup window.
        /// </summary>
        private bool _warmupComplete;
        /// <summary>
        /// Holds the timestamp of the first kernel event seen after Main's reset.
        /// </summary>
        private DateTime _warmupAnchor = DateTime.MinValue;

        // Tracks total DPC/ISR events processed this session
        private           int   _totalEvents;

        // Set to the instance whose Main() is currently running
        public static DpcMonitor ActiveInstance { get; private set; }

        // Static thresholds from settings — read on every event so changes apply without restarting.
        private static double DpcWarning       => App.AppData.Options.Dpc.DpcWarning;
        /// <summary>
        /// Timer DPCs use the timer pair, interrupts use the interrupt pair, and both plain and
        /// threaded DPCs use the DPC pair.
        /// </summary>
        private static double DpcCritical      => App.AppData.Options.Dpc.DpcCritical;
        private static double TimerDpcWarning  => App.AppData.Options.Dpc.TimerDpcWarning;
        private static double TimerDpcCritical => App.AppData.Options.Dpc.TimerDpcCritical;
        private static double InterruptWarning => App.AppData.Options.Dpc.InterruptWarning;
        private static double InterruptCritical => App.AppData.Options.Dpc.InterruptCritical;

        /// <summary>
        /// Stopping the session lets Main's blocking StartProcessing return and run its cleanup;
        /// the handlers are removed so a later Main, which adds them again, does not receive each
        /// event twice.
        /// </summary>
        public void StopProcessing()
        {
            try
            {
                _traceSessionService?.StopProcessing();
                if (_traceSessionService != null) _traceSessionService.ImageLoadEvent -= OnImageLoad;
                if (_traceSessionService != null) _traceSessionService.KernelEvent -= OnKernelAll;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so Dispose still goes on to dispose the
                // session service.
                NewLogs.AddCritical(LogEntry.ActionType.None, $"Error stopping processing: {ex.Message}");
            }
        }

        public void Dispose()
        {
            StopProcessing();
            // Runs after StopProcessing, so the session has already been told to stop when the
            // service is disposed.
            _traceSessionService?.Dispose();
        }



        // --------------------------
        // Handle all DPC/Timer DPC/ISR events in one method
        // --------------------------
        private void OnKernelAll(TraceEvent data)
        {
            // Suppress historical event replay on startup / new session
            if (!_warmupComplete)
            {
                // Example: a first event at t=10.0 s sets the anchor, events before t=12.0 s
                // return here, and the first event at or after 12.0 s ends warmup and raises
                // WarmupCompleted once.
                if (_warmupAnchor == DateTime.MinValue) _warmupAnchor = data.TimeStamp;
                if (data.TimeStamp - _warmupAnchor < WarmupPeriod) return;
                _warmupComplete = true;
                WarmupCompleted?.Invoke(this, EventArgs.Empty);
            }

            // DPC / TimerDPC / ThreadedDPC
            if (data is DPCTraceData dpc &&
                (dpc.OpcodeName == "DPC" || dpc.OpcodeName == "TimerDPC" || dpc.OpcodeName == "ThreadedDPC"))
            {
                // Counted before the Unknown check, so the total includes events that no module
                // covers.
                Interlocked.Increment(ref _totalEvents);

                // ElapsedTimeMSec is in milliseconds; 0.125 ms becomes 125 µs, the unit that every
                // threshold and stat here uses.
                double micros = dpc.ElapsedTimeMSec * 1000.0;
                string foundDriver = GetDriverName(dpc.Routine, out ulong baseAddr, out ulong size, out string version);

                // Events outside every known module are left out of all stats, including the live
                // ones.
                if (foundDriver == "Unknown") return;

                string eventType = dpc.OpcodeName == "TimerDPC" ? "TimerDPC"
                                 : dpc.OpcodeName == "ThreadedDPC" ? "ThreadedDPC"
                                 : "DPC";

                // An offset from the module base stays the same if the driver loads at a different
                // address; routine 0xFFFFF80012345678 in a module based at 0xFFFFF80012340000
                // gives 0x5678.
                ulong moduleOffset = baseAddr != 0 ? dpc.Routine - baseAddr : dpc.Routine;

                // Live stats are updated before the lite check, so both modes feed
                // SnapshotLiveStats.
                _liveStats.GetOrAdd(eventType, _ => new CategoryLiveStat()).Report(micros, foundDriver);

                if (_lite) return;

                // Starts at 1 for a new key and adds one per repeat; the routine and version are
                // part of the key, so one offset can produce several rows.
                _driverEventCounts.AddOrUpdate((foundDriver, eventType, moduleOffset, dpc.Routine, version), 1, (key, count) => count + 1);
                // Update is lock-free, so concurrent events on the same key add to one
                // DurationStats without losing sums or counts.
                _driverEventDurations.GetOrAdd((foundDriver, eventType, moduleOffset), _ => new DurationStats()).Update(micros);

                // Only TimerDPC selects the timer pair; ThreadedDPC falls through to the DPC
                // thresholds.
                double warningThreshold = dpc.OpcodeName == "TimerDPC" ? TimerDpcWarning : DpcWarning;
                double criticalThreshold = dpc.OpcodeName == "TimerDPC" ? TimerDpcCritical : DpcCritical;

                // Events below the warning threshold stop here; events at or above it are
                // recorded, critical ones included.
                if (micros < warningThreshold) return;

                var key = (eventType, moduleOffset);
                // For a new key the first EventInfo is stored; otherwise the existing record is
                // updated in place. The two flags exclude each other: with warning 100 and
                // critical 500, 300 µs counts as a warning and 600 µs as critical.
                _thresholdEvents.AddOrUpdate(key,
                    new EventInfo(micros, foundDriver, baseAddr, dpc.Routine, moduleOffset, version, dpc.ProcessorNumber, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold),
                    (k, existing) => {
                        existing.Update(micros, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold);
                        return existing;
                    });

                lock (_thresholdEvents2)
                if (micros >= criticalThreshold)
                {
                    // Each recorded event becomes its own entry carrying its event type, unlike
                    // the merged per-key record above.
                    _thresholdEvents2.Add(new EventInfo(micros, foundDriver, baseAddr, dpc.Routine, moduleOffset, version, dpc.ProcessorNumber, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold, eventType));
                }
                else
                {
                    _thresholdEvents2.Add(new EventInfo(micros, foundDriver, baseAddr, dpc.Routine, moduleOffset, version, dpc.ProcessorNumber, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold, eventType));
                }
            }

            // ISR
            else if (data is ISRTraceData isr && isr.OpcodeName == "ISR")
            {
                // Follows the same steps as the DPC branch, using the fixed category Interrupt and
                // the interrupt threshold pair.
                Interlocked.Increment(ref _totalEvents);

                double micros = isr.ElapsedTimeMSec * 1000.0;
                string foundDriver = GetDriverName(isr.Routine, out ulong baseAddr, out ulong size, out string version);

                if (foundDriver == "Unknown") return;

                const string eventType = "Interrupt";
                // With base 0 the raw routine address is used as the offset.
                ulong moduleOffset = baseAddr != 0 ? isr.Routine - baseAddr : isr.Routine;

                _liveStats.GetOrAdd(eventType, _ => new CategoryLiveStat()).Report(micros, foundDriver);

                // In lite mode interrupts reach only the live stats, like DPCs.
                if (_lite) return;

                _driverEventCounts.AddOrUpdate((foundDriver, eventType, moduleOffset, isr.Routine, version), 1, (key, count) => count + 1);
                _driverEventDurations.GetOrAdd((foundDriver, eventType, moduleOffset), _ => new DurationStats()).Update(micros);

                double warningThreshold = InterruptWarning;
                double criticalThreshold = InterruptCritical;

                if (micros < warningThreshold) return;

                var key = (eventType, moduleOffset);
                _thresholdEvents.AddOrUpdate(key,
                    new EventInfo(micros, foundDriver, baseAddr, isr.Routine, moduleOffset, version, isr.ProcessorNumber, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold),
                    (k, existing) => {
                        existing.Update(micros, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold);
                        return existing;
                    });

                lock (_thresholdEvents2)
                if (micros >= criticalThreshold)
                    _thresholdEvents2.Add(new EventInfo(micros, foundDriver, baseAddr, isr.Routine, moduleOffset, version, isr.ProcessorNumber, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold, eventType));
                else
                    _thresholdEvents2.Add(new EventInfo(micros, foundDriver, baseAddr, isr.Routine, moduleOffset, version, isr.ProcessorNumber, micros >= criticalThreshold, micros >= warningThreshold && micros < criticalThreshold, eventType));
            }
        }

        /// <summary>
        /// Only image loads in the kernel address range with a .sys, .exe or .dll extension reach
        /// the module list.
        /// </summary>
        private void OnImageLoad(ImageLoadTraceData data)
        {
            string moduleName = data.FileName ?? "Unknown";
            // A null FileName becomes Unknown, which has no accepted extension and is rejected by
            // the next check.
            if (string.IsNullOrEmpty(moduleName)) return;

            // Filter for driver files (.sys), executables (.exe), or libraries (.dll)
            if (!moduleName.EndsWith(".sys", StringComparison.OrdinalIgnoreCase) && !moduleName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !moduleName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                return;

            // ONLY process kernel-mode images (ImageBase >= 0xFFFF800000000000)
            // User-mode DLLs have much lower addresses and are never DPC routines
            if (data.ImageBase < 0xFFFF800000000000UL) return;

            // Extract just the filename from the full path
            int lastSlash = moduleName.LastIndexOf('\\');
            // Names are stored without their directory, so GetDriverName and GetEventStats compare
            // bare file names.
            if (lastSlash >= 0)
                moduleName = moduleName.Substring(lastSlash + 1);

            // The version is read from the full path before the name is shortened; any path that
            // is not a readable file gives N/A.
            string version = GetFileVersion(data.FileName);
            // Marked as an image-load entry, so GetDriverName prefers it over a snapshot entry
            // covering the same address.
            var newModule = new ModuleInfo(data.ImageBase, (ulong)data.ImageSize, moduleName, version, isFromImageLoad: true);


            // A ConcurrentBag cannot remove a chosen item, so it is rebuilt: every entry with the
            // same bare name, snapshot entries included, is dropped, and then the new module is
            // added. The lock keeps two image loads from rebuilding the bag at once.
            lock (_loadedModules)
            {

                // Simple approach: create a new list and replace the bag
                var newBag = new ConcurrentBag<ModuleInfo>(_loadedModules.Where(m => m.ModuleName != moduleName));
                while (_loadedModules.TryTake(out _)) { }
                foreach (var module in newBag) _loadedModules.Add(module);
                _loadedModules.Add(newModule);
            }

            // Clear routine cache so events retry with new module info
            _routineToDriverCache.Clear();
            // The cache is emptied after the bag holds the new module, so the next lookup of any
            // address scans the updated list.
            ModulesUpdated?.Invoke(this, EventArgs.Empty);
        }



        /// <summary>
        /// Fills the module list from the kernel's module snapshot before tracing starts, retrying
        /// with a larger buffer until the query succeeds or fails with any other status.
        /// </summary>
        private void LoadInitialDrivers()
        {
            // Use NtQuerySystemInformation with SystemModuleInformation (11)
            uint size = 1024 * 1024; // Start with 1MB
            IntPtr buffer = IntPtr.Zero;

            try
            {
                while (true)
                {
                    // Every pass allocates a new buffer; the length-mismatch branch frees the old
                    // one first.
                    buffer = Marshal.AllocHGlobal((int)size);
                    int status = NtQuerySystemInformation(11, buffer, size, out uint required);

                    if (status == 0) // Success
                    {
                        // Read the module array — first at offset 0, then sequentially.
                        var sys = Marshal.PtrToStructure<SYSTEM_MODULE_INFORMATION>(buffer);
                        // The entries follow the count field padded to pointer size, so on 64-bit
                        // the first entry starts 8 bytes in.
                        IntPtr iterPtr = buffer + IntPtr.Size; // skip count + padding
                        for (uint i = 0; i < sys.NumberOfModules; i++)
                        {
                            var module = Marshal.PtrToStructure<SYSTEM_MODULE_INFORMATION_ENTRY>(iterPtr);
                            // Defensive null-term split in case padding is non-zero.
                            string modulePath = Encoding.ASCII.GetString(module.ImageName).TrimEnd('\0');
                            int firstNullIdx = modulePath.IndexOf('\0');
                            if (firstNullIdx >= 0) modulePath = modulePath.Substring(0, firstNullIdx);
                            if (!string.IsNullOrEmpty(modulePath))
                            {
                                // The version is looked up from the resolved full path before the
                                // name is cut down to a bare file name.
                                string version = GetFileVersion(ResolveKernelPath(modulePath));
                                int lastSlash = modulePath.LastIndexOf('\\');
                                if (lastSlash >= 0) modulePath = modulePath.Substring(lastSlash + 1);
                                // Snapshot entries keep the default isFromImageLoad of false, so
                                // image-load entries covering the same address win in
                                // GetDriverName.
                                if (modulePath.EndsWith(".sys", StringComparison.OrdinalIgnoreCase) || modulePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || modulePath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                                    _loadedModules.Add(new ModuleInfo((ulong)module.Base, module.Size, modulePath, version));
                            }
                            // The marshaled struct size is the step between entries, so the struct
                            // layout must match the native one exactly.
                            iterPtr += Marshal.SizeOf<SYSTEM_MODULE_INFORMATION_ENTRY>();
                        }
                        break;
                    }
                    else if (status == unchecked((int)0xC0000004)) // STATUS_INFO_LENGTH_MISMATCH
                    {
                        Marshal.FreeHGlobal(buffer);
                        // Example: a required size of 300000 bytes leads to a retry with 301024
                        // bytes.
                        size = required + 1024; // Add buffer
                    }
                    else
                    {
                        // Other error
                        break;
                    }
                }
            }
            finally
            {
                // Frees the buffer from the final query, whether it succeeded or failed.
                if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
            }
            // Raised even when the query failed and no modules were added.
            ModulesUpdated?.Invoke(this, EventArgs.Empty);
        }



        // --------------------------
        // P/Invoke Definitions Using Marshal
        // --------------------------
        [DllImport("psapi.dll", SetLastError = true)]
        static extern bool EnumDeviceDrivers(
            IntPtr[] imageBases,
            uint arraySizeBytes,
            out uint neededBytes);

        [DllImport("psapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetDeviceDriverFileName(
            IntPtr imageBase,
            StringBuilder fileName,
            int size);

        /// <summary>
        /// Returns an NTSTATUS: 0 means success, and on a length mismatch the needed size comes
        /// back through returnLength.
        /// </summary>
        [DllImport("ntdll.dll")]
        static extern int NtQuerySystemInformation(int systemInformationClass, IntPtr systemInformation, uint systemInformationLength, out uint returnLength);


        // --------------------------
        // A simple helper to replace \SystemRoot\  with C:\Windows
        // --------------------------
        static string ResolveKernelPath(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                    return path;

                // Get the system directory (usually C:\Windows)
                string systemRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

                // Replace \SystemRoot\ with the actual Windows path
                if (path.Contains(@"\SystemRoot\", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: \SystemRoot\system32\drivers\x.sys becomes
                    // C:\Windows\system32\drivers\x.sys when Windows lives in C:\Windows.
                    path = path.Replace(@"\SystemRoot\", systemRoot + @"\", StringComparison.OrdinalIgnoreCase);
                }

                // If path starts with a drive letter but that drive doesn't exist, move it onto the system drive
                string drivePart = Path.GetPathRoot(path);
                if (!string.IsNullOrEmpty(drivePart) && path.Length >= 2 && path[1] == ':' && !Directory.Exists(drivePart))
                {
                    path = Path.Combine(Path.GetPathRoot(systemRoot) ?? @"C:\", path.Substring(2));
                }

                // Normalize the path
                path = System.IO.Path.GetFullPath(path);
                // Any exception while resolving returns the path as it stood at that point.
                return path;
            }
            catch (Exception)
            {
                // If something goes wrong, just return the original path
                return path;
            }
        }

        // Helper: find file version for the DPC's module
        static string GetFileVersion(string filePath)
        {
            // Returns N/A for an empty or missing path, for a file without a version string, and
            // on any exception, so callers never get null.
            try
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    var info = FileVersionInfo.GetVersionInfo(filePath);
                    return info.FileVersion ?? "N/A";
                }
            }
            catch (Exception)
            {
                // If anything fails, just return N/A
            }
            return "N/A";
        }

        // Returns the driver name for a given routine address
        private string GetDriverName(ulong routine, out ulong baseAddress, out ulong moduleSize, out string version)
        {
            // The outs are preset, so the Unknown path returns base 0, size 0 and N/A.
            baseAddress = 0;
            moduleSize = 0;
            version = "N/A";

            // Fast path: check routine cache
            if (_routineToDriverCache.TryGetValue(routine, out string cachedName))
            {
                // A cache hit still checks that a module with that name spans the address, because
                // OnImageLoad can replace modules between events. No stored module is named
                // Unknown, so a cached Unknown never matches and falls through to a fresh lookup.
                foreach (var module in _loadedModules)
                {
                    if (module.ModuleName == cachedName && module.ContainsAddress(routine))
                    {
                        baseAddress = module.BaseAddress;
                        moduleSize = module.Size;
                        version = module.Version;
                        return cachedName;
                    }
                }
                // Stale cache entry — remove and re-resolve
                _routineToDriverCache.TryRemove(routine, out _);
            }

            // Resolve: find module containing this routine address
            ModuleInfo kernelMatch = null;
            // Scans every module. When ranges overlap, the first match is kept unless a later
            // image-load entry matches while the kept one is a snapshot entry.
            foreach (var module in _loadedModules)
            {
                if (module.ContainsAddress(routine))
                {
                    // Prefer ImageLoad modules over kernel snapshot for better version info
                    if (kernelMatch == null || (module.IsFromImageLoad && !kernelMatch.IsFromImageLoad))
                        kernelMatch = module;
                }
            }

            if (kernelMatch != null)
            {
                // Only the name is cached; base, size and version are read again from the matching
                // module on every hit.
                _routineToDriverCache[routine] = kernelMatch.ModuleName;
                baseAddress = kernelMatch.BaseAddress;
                moduleSize = kernelMatch.Size;
                version = kernelMatch.Version;
                return kernelMatch.ModuleName;
            }

            // Not found — mark Unknown
            string unknown = "Unknown";
            _routineToDriverCache[routine] = unknown;
            return unknown;
        }

        // ETW processing runs on a background thread; use atomic helpers for all shared stats.
        private sealed class DurationStats
        {
            /// <summary>
            /// The last reported duration, written with Volatile.Write so other threads see the
            /// whole value.
            /// </summary>
            public double Current;   // volatile write — last seen value
            public double Max;       // CAS max — monotonically increasing
            public double Sum;       // CAS sum
            public long   Count;     // Interlocked count

            public void Update(double micros)
            {
                Volatile.Write(ref Current, micros);

                // Retries only while the new value still beats the stored max and another thread
                // changed it in between, so Max only grows.
                double newMax;
                do { newMax = Max; }
                while (micros > newMax && Interlocked.CompareExchange(ref Max, micros, newMax) != newMax);

                // Interlocked has no add for doubles, so the sum is read, added to and swapped
                // back until no other thread wrote in between.
                double s, newSum;
                do { s = Sum; newSum = s + micros; }
                while (Interlocked.CompareExchange(ref Sum, newSum, s) != s);

                Interlocked.Increment(ref Count);
            }

            /// <summary>
            /// Example: updates of 100 and 300 give Sum 400, Count 2 and Avg 200; before any update
            /// it returns 0.
            /// </summary>
            public double Avg => Count > 0 ? Sum / Count : 0;
        }

        // P/Invoke structures for loaded kernel modules (sys, exe, dll)
        private struct SYSTEM_MODULE_INFORMATION
        {
            /// <summary>
            /// Only this count is read from the struct; LoadInitialDrivers reads the entries
            /// straight from the buffer.
            /// </summary>
            public uint NumberOfModules;
            // Flexible array member — not dereferenced from C#.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public SYSTEM_MODULE_INFORMATION_ENTRY[] Modules;
        }

        /// <summary>
        /// Sequential layout mirrors the native entry; adding, removing or reordering fields
        /// changes the marshaled size and misplaces every entry after the first.
        /// </summary>
        private struct SYSTEM_MODULE_INFORMATION_ENTRY
        {
            public uint Reserved1;
            public uint Reserved2;
            public uint Reserved3;
            public uint Reserved4;  // full 16 bytes for x64 layout
            public IntPtr Base; public uint Size; public uint Flags; public ushort Index; public ushort NameLength; public ushort LoadCount; public ushort ModuleNameOffset;
            /// <summary>
            /// A fixed 256-byte ASCII buffer holding the module's full path, padded with zeros.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] ImageName;
        }
    }
}
