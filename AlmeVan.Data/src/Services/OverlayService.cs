/*
 * Drives a live game overlay from two thread-pool timers. A one-second tick detects the game,
 * reads sensors and the game's process, thread, memory, VRAM and DPC figures, and builds every
 * text block off the UI thread; a 250 ms tick drains frame times for the graph. Each tick ends in
 * one dispatcher BeginInvoke that either hides the window or pushes all results in, reusing
 * collection elements by index. Between ticks it keeps the resolved game, the FPS ring, frame-gen
 * state and previous counter readings, which are reset on hide or once the grace period expires.
 * Initialize must run on the UI thread before the hotkey works, Show starts the timers, Hide stops
 * them, and Dispose releases everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.Views;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Vram.Core;
using AlmeVan.Data.Vram.Interop;

namespace AlmeVan.Data.Services
{
    /// <summary>Owns the in-game overlay: the window, its refresh timers, the global hotkey,
    /// and what to show.</summary>
    public sealed class OverlayService : IDisposable
    {
        /// <summary>How long the overlay keeps showing for after the game exits before
        /// dropping back to the main window. Smooths over crashes, alt-tabs and the
        /// foreground-detection flickering between frames of the same game.</summary>
        private static readonly TimeSpan GameGracePeriod = TimeSpan.FromSeconds(30);
        /// <summary>Delay before the first overlay tick when the overlay opens at startup, so its
        /// sensor reads don't run back to back with the app's own startup hardware reads.</summary>
        private static readonly TimeSpan StartupTickDelay = TimeSpan.FromSeconds(2);

        /// <summary>Global hotkey identity. The hotkey is registered on the main window, whose
        /// message loop receives WM_HOTKEY; it is unregistered on Dispose.</summary>
        private const int HotkeyId = 0xB001;
        /// <summary>
        /// Win32 RegisterHotKey modifier flags and the virtual-key code for the O key;
        /// RegisterHotkey combines them as MOD_CONTROL | MOD_ALT to give Ctrl+Alt+O.
        /// </summary>
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint VK_O = 0x4F;
        /// <summary>
        /// The message RegisterHotKey posts to the registering window; HotkeyHook acts on it only
        /// when wParam also equals HotkeyId.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;

        /// <summary>Fast tick period: frame-time drain during play.</summary>
        private const int FastTickMs = 250;
        /// <summary>Frame-time stream pacing: the graph displays what was rendered this long ago,
        /// so it plays back at real time as one fluid sweep.</summary>
        private const double FtGraphDelayMs = 600;
        /// <summary>Overlay tick period, also the FPS averaging window.</summary>
        private const int RefreshMs = 1000;

        /// <summary>Game GPU binding refresh cadence.</summary>
        private static readonly TimeSpan GameGpuRefresh = TimeSpan.FromSeconds(15);

        /// <summary>Frozen bar brushes — never animate these.</summary>
        private static readonly System.Windows.Media.Brush BrushOk = Freeze(0x69, 0xB9, 0xAC);
        /// <summary>
        /// Bucket 1 and bucket 2 colors shared by all three reconcile methods; they are built once
        /// at type load, so the dispatcher callback assigns the same instances every tick.
        /// </summary>
        private static readonly System.Windows.Media.Brush BrushWarn = Freeze(0xFF, 0x98, 0x00);
        private static readonly System.Windows.Media.Brush BrushCrit = Freeze(0xF4, 0x43, 0x36);
        /// <summary>Display order of the DPC bars.</summary>
        private static readonly string[] BarOrder = { "Interrupt", "DPC", "TimerDPC", "ThreadedDPC" };

        /// <summary>
        /// Sensor reader over the shared Computer. Each displayed tick calls Read with the game's
        /// adapter name when that binding belongs to the current game, and with null otherwise.
        /// </summary>
        private readonly OverlayMonitor _monitor;
        /// <summary>
        /// Created lazily by EnsureWindow and dropped by SyncRenderer when the renderer setting
        /// flips. The fast tick reads it into a local once and hands that local to its dispatcher
        /// callback.
        /// </summary>
        private IOverlayWindow _window;
        /// <summary>
        /// Created by BuildProcs on first use; disposed and nulled when the list is turned off, on
        /// Hide, and on grace expiry.
        /// </summary>
        private OverlayProcessSampler _procSampler;
        /// <summary>
        /// Exists only while both GameThreads and GameThreadNames are on; BuildGameThreads, Hide
        /// and grace expiry dispose it.
        /// </summary>
        private OverlayThreadNames _threadNames;
        /// <summary>
        /// Created on the first detection tick and then kept for the life of the service.
        /// </summary>
        private OverlayGameDetector _gameDetector;
        /// <summary>Foreground-process exclusion (used with auto-detect off), refreshed every
        /// other overlay tick.</summary>
        private bool _foregroundExcluded;
        /// <summary>
        /// Shared by both timers. The slow tick creates it through EnsureFps and may null it
        /// through StopFps, so the fast tick copies the reference to a local before every use.
        /// </summary>
        private OverlayFpsMonitor _fps;
        /// <summary>Own DPC monitor, started only pre-Start or when the app is NOT on the DPC tab.</summary>
        private DpcMonitor _ownDpc;
        /// <summary>
        /// The task running the own monitor's Main loop. Once it has completed, EnsureOwnDpc treats
        /// the monitor as dead and rebuilds it. It is read and written under _dpcLock together with
        /// _ownDpc.
        /// </summary>
        private Task _ownDpcTask;
        /// <summary>
        /// Created once by the first Show and reused afterwards: Hide parks both timers with
        /// Infinite rather than disposing them, and only Dispose frees them.
        /// </summary>
        private System.Threading.Timer _timer;
        /// <summary>Reflex frame path: drain the frame buffer fast during play.</summary>
        private System.Threading.Timer _fastTimer;
        /// <summary>
        /// Kept so Dispose can unregister the hotkey and remove the hook on the same handle; they
        /// stay zero or null when no main window was found.
        /// </summary>
        private HwndSource _hotkeySource;
        private IntPtr _hotkeyHwnd;
        private bool _disposed;

        /// <summary>Last resolved game — kept through the grace period, cleared on expiry.</summary>
        private int _gamePid;
        /// <summary>
        /// The game's window. The dispatcher callback reads its client rectangle each tick to
        /// anchor the overlay, and falls back to ClearGameAnchor when it is zero or the rectangle
        /// read fails.
        /// </summary>
        private IntPtr _gameHwnd;
        private string _gameName;
        /// <summary>
        /// The render API is detected once per game pid; _apiPid records which pid _gameApi belongs
        /// to, so a restart of the game under a new pid triggers a fresh detection.
        /// </summary>
        private string _gameApi;
        private int _apiPid;
        /// <summary>Last rendered (simulation) FPS while frame generation is active.</summary>
        private double _simFpsCurrent;
        /// <summary>Last resolved game FPS, also fed to the graph ring.</summary>
        private double _fpsCurrent;
        /// <summary>True while the main app's DPC tab is selected — it owns its own monitors then.</summary>
        private volatile bool _dpcTabSelected;

        /// <summary>Window visibility mirror for the background tick.</summary>
        private volatile bool _display;
        /// <summary>Tick-owned edge tracker: true once the window has been shown (tab switch).</summary>
        private bool _wasDisplayed;
        /// <summary>
        /// Tick counter whose parity gates game detection and the foreground-exclusion poll to
        /// every other tick, about every 2 s. Show resets it to 0 so the very first tick detects.
        /// </summary>
        private long _tick;

        /// <summary>FPS ring buffer for the graph: one smoothed sample at most every 450 ms.
        /// Display-only, cleared after a grace expiry — it never persists.</summary>
        private readonly double[] _fpsHistory = new double[120];
        /// <summary>
        /// Write index and fill count of _fpsHistory. The ring is full at 120 entries, after which
        /// the oldest entry sits at _fpsHistNext.
        /// </summary>
        private int _fpsHistNext;
        private int _fpsHistCount;
        private DateTime _lastHistPush = DateTime.MinValue;

        /// <summary>Last game sighting; the grace period runs from here.</summary>
        private DateTime _lastGameSeen = DateTime.MinValue;

        /// <summary>
        /// Guards the _ownDpc/_ownDpcTask pair, which is touched both from the tick thread and from
        /// OnMainTabChanged on the UI thread.
        /// </summary>
        private readonly object _dpcLock = new();

        /// <summary>True while the presented rate is well above the rendered rate.</summary>
        private bool _frameGenActive;
        /// <summary>0 = Real (single-pass average); N > 0 = sliding window size 2…8, set by the
        /// overlay tick from the game's presented/rendered ratio. Display-only — never persisted.</summary>
        private int _fgWindowSize;

        /// <summary>Game GPU binding on multi-GPU machines.</summary>
        private static Dictionary<string, string> adapterNames;
        /// <summary>
        /// Adapter description chosen by ResolveGameGpu for _gameGpuPid. The tick passes it to
        /// _monitor.Read only while that pid is still the current game.
        /// </summary>
        private string _gameGpuName;
        private int _gameGpuPid;
        /// <summary>
        /// Stopwatch timestamp of the last resolve attempt, compared against GameGpuRefresh.
        /// </summary>
        private long _gameGpuTicks;
        /// <summary>
        /// GPU count copied from the latest sample. It starts at 0, so the first displayed tick
        /// never resolves a binding; resolution begins on a later tick once a sample has reported
        /// two or more GPUs.
        /// </summary>
        private int _gpuCount;
        /// <summary>
        /// Per-adapter VRAM lines from the last resolve, reused by LogGpuChoice. Null until a
        /// resolve has enumerated the counters.
        /// </summary>
        private string _gameGpuVramDiag;
        /// <summary>
        /// The pid and GPU name of the last log entry, so LogGpuChoice writes only when either
        /// changes.
        /// </summary>
        private string _loggedGpuName;
        private int _loggedGpuPid;

        /// <summary>Sliding-window frametime average (width _ftWinSize over the last values):
        /// pure arithmetic, display-only.</summary>
        private int _ftWinSize;
        /// <summary>
        /// Ring state for SlidingAverageFrametimes. The capacity of 8 matches the upper clamp of
        /// _fgWindowSize, and only the first _ftWinSize slots are used.
        /// </summary>
        private int _ftWinHead;
        private int _ftWinCount;
        private double _ftWinSum;
        private readonly double[] _ftWin = new double[8];

        /// <summary>Per-thread CPU time of the previous tick, for the game-threads block.</summary>
        private Dictionary<int, long> _thrPrev = new();
        /// <summary>
        /// Timestamp and game pid of the previous thread snapshot. A pid change makes the elapsed
        /// time 0, which suppresses percentages for one tick.
        /// </summary>
        private long _thrPrevTicks;
        private int _thrPid;
        /// <summary>Previous I/O and hard-fault counters, for the game memory/IO rates.</summary>
        private long _ioPrevBytes;
        /// <summary>
        /// Previous hard-fault count, kept as uint to match the snapshot's counter type.
        /// </summary>
        private uint _ioPrevFaults;
        private long _ioPrevTicks;
        private int _ioPid;

        /// <summary>
        /// Row limit for the threads block, and the minimum CPU share a non-tagged thread needs to
        /// be listed.
        /// </summary>
        private const int GameThreadRowsCap = 16;
        private const double GameThreadMinPct = 0.5;

        /// <summary>
        /// Subscribes to main-tab changes at construction; Dispose unsubscribes.
        /// </summary>
        public OverlayService(LibreHardwareMonitor.Hardware.Computer computer)
        {
            _monitor = new OverlayMonitor(computer);
            Messenger.Instance.TabChanged += OnMainTabChanged;
        }

        /// <summary>Overlay visibility — main thread only.</summary>
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Set whenever detection finds a game. Unlike _gameName, it is never cleared by Hide or by
        /// grace expiry.
        /// </summary>
        public string LastGameName { get; private set; }

        /// <summary>Wire the hotkey; show immediately when it was saved as open. Must run on the
        /// main (UI) thread after the main window exists — RegisterHotKey hooks the main
        /// window's message source.</summary>
        public void Initialize()
        {
            // Hooks the hotkey before any show, so the saved-open state and the hotkey are both
            // live from startup.
            RegisterHotkey();
            if (App.AppData.Options.Overlay.Enabled)
            {
                // The saved-open path uses the startup delay; the public Show uses zero.
                Show(StartupTickDelay);
            }
        }

        /// <summary>Hotkey handler and tray right-click — main thread only. Persists the new
        /// state: the overlay is meant to be used in-game, where the main window is
        /// never opened, so leaving "open" unpersisted would mean it never comes back on restart.</summary>
        public void Toggle()
        {
            // Toggle reads IsVisible after Show or Hide, so the persisted flag always matches the
            // resulting state.
            if (IsVisible)
            {
                Hide();
            }
            else
            {
                Show();
            }

            // SaveAll runs on every toggle, from the hotkey or the tray.
            App.AppData.Options.Overlay.Enabled = IsVisible;
            ManageOptions.SaveAll(false);
        }

        /// <summary>
        /// Public entry point with no delay: the first tick fires as soon as the timer is armed.
        /// </summary>
        public void Show() => Show(TimeSpan.Zero);

        /// <summary>Main thread only. <paramref name="firstTickDelay"/> defers just the FIRST
        /// timer callback (used at startup); manual shows refresh immediately.</summary>
        private void Show(TimeSpan firstTickDelay)
        {
            // A second Show while visible would re-arm the timers and reset _tick, so it returns
            // early instead.
            if (IsVisible)
            {
                return;
            }

            // Read once here; the ticks re-read the option every time, so changing it while
            // visible takes effect from the next tick.
            var autoDetect = App.AppData.Options.Overlay.AutoGameDetect;
            // Manual mode shows from the first tick — gating display on a resolved game
            // would mean the hotkey does nothing until a fullscreen window happens to exist.
            // Auto mode stays hidden until a tick resolves a game (shown there),
            // so the window doesn't flash over the desktop at login.
            if (autoDetect)
            {
                ApplyWindowSettings();
            }
            else
            {
                EnsureWindow().Show();
            }
            // _display also gates the fast tick. With auto-detect on it stays false until a tick
            // resolves a game, so no frames are fed to a hidden window.
            IsVisible = true;
            _tick = 0;
            _display = !autoDetect;

            // Both timers are created disarmed (Infinite) and armed by Change below. This lets a
            // re-Show reuse them after Hide parked them.
            _timer ??= new System.Threading.Timer(OnTick, null,
                System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _fastTimer ??= new System.Threading.Timer(OnFastTick, null,
                System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            // For example, at startup the slow tick fires at 2 s, 3 s, 4 s and so on, and the fast
            // tick at 2.25 s, 2.5 s and so on: the 250 ms offset keeps the first fast tick from
            // landing on the slow one.
            _timer.Change(firstTickDelay, TimeSpan.FromMilliseconds(RefreshMs));
            // Offset the fast tick between the slow ones.
            _fastTimer.Change(firstTickDelay + TimeSpan.FromMilliseconds(FastTickMs),
                TimeSpan.FromMilliseconds(FastTickMs));
        }

        /// <summary>Creates the window for the configured renderer on first use and pushes
        /// the settings into it.</summary>
        private IOverlayWindow EnsureWindow()
        {
            // The renderer setting is read only when the window is built; a later change is
            // applied by SyncRenderer, which drops the window so this branch builds the other
            // type.
            if (_window == null)
            {
                _window = App.AppData.Options.Overlay.Renderer == OverlayRenderer.Wpf
                    ? new OverlayWpfView()
                    : new OverlayView();
                // Settings are pushed at creation so the first Show already has corner, font and
                // opacity; after that, the tick re-applies them every displayed second.
                ApplyWindowSettings();
            }
            return _window;
        }

        /// <summary>Main thread. Tears the window down when the renderer setting changed since
        /// it was created; the next EnsureWindow builds the other type.</summary>
        private void SyncRenderer()
        {
            // Nothing to sync before the first window exists; EnsureWindow will build the
            // configured type anyway.
            if (_window == null)
            {
                return;
            }
            var wantWpf = App.AppData.Options.Overlay.Renderer == OverlayRenderer.Wpf;
            // Compares the wanted renderer with the concrete type of the live window; a mismatch
            // means the setting changed since the window was built.
            if (wantWpf != (_window is OverlayWpfView))
            {
                // The frame stream is stopped and the window hidden before Dispose, so nothing
                // keeps drawing into a disposed window. Nulling it makes EnsureWindow build the
                // new type.
                _window.StopFrametimeStream();
                _window.Hide();
                _window.Dispose();
                _window = null;
            }
        }

        /// <summary>Push the whole settings surface into the window — main thread.</summary>
        private void ApplyWindowSettings()
        {
            // In auto mode, Show calls this before any window exists; the settings then arrive
            // through EnsureWindow on the first displayed tick.
            if (_window == null)
            {
                return;
            }
            var cfg = App.AppData.Options.Overlay;
            _window.Corner = cfg.Corner;
            _window.SetFontSize(cfg.FontSize);
            _window.SetContentOpacity(cfg.OpacityPercent);
            _window.SetFrametimeRefresh(cfg.FrametimeRefreshHz);
            _window.SetGpuPriority(cfg.GpuPriority);
            // Position is applied last because it can depend on the corner and size set just
            // above.
            _window.ApplyPosition();
        }

        /// <summary>Timers stopped and the window hidden first, then the samplers released.</summary>
        public void Hide()
        {
            // Makes Hide idempotent, so Toggle and the tick paths can call it without tracking
            // state.
            if (!IsVisible)
            {
                return;
            }

            // Timers are parked, not disposed, so the next Show reuses them. A tick already
            // running keeps going, which is why its callbacks recheck IsVisible.
            _timer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _fastTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _display = false;
            _wasDisplayed = false; // the next showing is a fresh session → auto-switch again
            _window?.Hide();
            _window?.StopFrametimeStream();
            IsVisible = false;
            // The samplers and trace sessions go after the window is hidden; the next Show
            // rebuilds them lazily on its ticks.
            _procSampler?.Dispose();
            _procSampler = null;
            _threadNames?.Dispose();
            _threadNames = null;
            // The own DPC session and the frame monitor are both stopped here, so a hidden overlay
            // holds no event sessions.
            StopOwnDpc();
            StopFps();
            // The game state is cleared so a later Show starts detection from scratch.
            // LastGameName and the grace timestamp are left as they are.
            _gamePid = 0;
            _gameHwnd = IntPtr.Zero;
            _gameName = null;
            // Only the count and write index are reset; stale values in the ring are overwritten
            // before they can be read back.
            _fpsHistCount = 0;
            _fpsHistNext = 0;
        }

        /// <summary>
        /// Win32 global hotkey registration; the id is matched against wParam of WM_HOTKEY in
        /// HotkeyHook.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Attaches HotkeyHook to the main window's HwndSource, then registers Ctrl+Alt+O against
        /// that handle. The return value of RegisterHotKey is ignored, and any exception is only
        /// logged.
        /// </summary>
        private void RegisterHotkey()
        {
            try
            {
                // Application.Current is null-checked because this can run while the app object is
                // not yet available.
                var window = Application.Current?.MainWindow;
                if (window == null && Application.Current != null)
                {
                    // At logon the main window may not be set yet — find it in the open windows.
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is AlmeVan.Data.Views.MainWindowView)
                        {
                            window = w;
                            break;
                        }
                    }
                }
                if (window == null)
                {
                    return; // no opening hotkey then — the tray entry still toggles
                }
                // EnsureHandle creates the native handle if the window has not been shown yet;
                // without a handle there would be no message source to hook.
                _hotkeyHwnd = new WindowInteropHelper(window).EnsureHandle();
                _hotkeySource = HwndSource.FromHwnd(_hotkeyHwnd);
                _hotkeySource?.AddHook(HotkeyHook);
                // Ctrl+Alt+O: unambiguous in-game, unlike bare O which is plausible
                // mid-match input. A taken combination just doesn't register.
                RegisterHotKey(_hotkeyHwnd, HotkeyId, MOD_CONTROL | MOD_ALT, VK_O);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Overlay hotkey registration failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs on the UI thread inside the main window's message loop, which is why Toggle may
        /// touch the window directly. It always returns zero; only the handled flag marks the
        /// hotkey as consumed.
        /// </summary>
        private IntPtr HotkeyHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY && (int) wParam == HotkeyId)
            {
                Toggle();
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Busy flags for the two timers: 0 is idle, 1 is running. They are set with
        /// CompareExchange and cleared with Volatile.Write, so overlapping callbacks skip instead
        /// of stacking up.
        /// </summary>
        private int _tickBusy;
        private int _fastTickBusy;
        /// <summary>Gameplay tick (250 ms): drains the frame buffer in near-real-time.
        /// Re-entry skips rather than stacks.</summary>
        private void OnFastTick(object state)
        {
            // Both the window and the visibility flags are read once up front. The window goes
            // into a local because the slow tick's dispatcher callback may replace _window
            // meanwhile.
            var w = _window;
            if (w == null || !IsVisible || !_display)
            {
                return;
            }
            // If the previous fast tick is still running, this one is dropped; the next drain
            // picks up the frames it would have taken.
            if (System.Threading.Interlocked.CompareExchange(ref _fastTickBusy, 1, 0) != 0)
            {
                return;
            }
            // Pool threads are reused, so the original priority is restored in finally rather than
            // leaving other pool work at BelowNormal.
            var saved = System.Threading.Thread.CurrentThread.Priority;
            try
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                OnFastTickCore(w);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.Priority = saved;
                System.Threading.Volatile.Write(ref _fastTickBusy, 0);
            }
        }

        /// <summary>
        /// Flushes the frame monitor, drains its frames, smooths them with a sliding average while
        /// frame generation is active, and posts the batch to the UI thread for FeedFrametimes. It
        /// returns early with FPS or the graph off, leaving the frames undrained.
        /// </summary>
        private void OnFastTickCore(IOverlayWindow window)
        {
            var fps = _fps;
            if (fps == null)
            {
                return;
            }
            var cfg = App.AppData.Options.Overlay;
            if (!cfg.ShowFps)
            {
                return;
            }
            // Flush runs whenever FPS is shown, even with the graph off.
            fps.Flush();
            if (!cfg.FrametimeGraph)
            {
                return;
            }
            // Drain frames on the tick and hand them to the UI thread in one batch —
            // a BeginInvoke *per frame* would flood the dispatcher, and the callback must
            // still check visibility (the tick can't see window show/hide).
            List<(double x, double ft)> ftFrames;
            List<(double x, double ft)> ftRealFrames;
            try
            {
                // Presented frames are averaged over _fgWindowSize only during frame generation.
                // With a window of 2 or less, or outside frame generation, the raw frames go
                // through and the partial window is reset.
                ftFrames = fps.DrainFrames();
                if (_frameGenActive && _fgWindowSize >= 2 && ftFrames != null)
                {
                    ftFrames = SlidingAverageFrametimes(ftFrames, _fgWindowSize);
                }
                else
                {
                    ResetFrametimeWindow(); // drop partial multi-pass accumulation on exit
                }
                // Rendered frames are drained every time so they don't pile up, but they are
                // passed on only during frame generation; otherwise the view gets null.
                var rendered = fps.DrainSimFrames();
                ftRealFrames = _frameGenActive ? rendered : null;
            }
            catch { return; }
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            // The lambda captures the drained lists and the window local. _frameGenActive and
            // _fgWindowSize are read when it runs, so they may reflect a newer slow tick.
            dispatcher.BeginInvoke(() =>
            {
                if (!IsVisible || !_display)
                {
                    return;
                }
                var c = App.AppData.Options.Overlay;
                if (c.ShowFps && c.FrametimeGraph)
                {
                    // The view is given at most 4 and at least 1. For example, a window size of 6
                    // becomes 4; outside frame generation it is always 1.
                    int ws = _frameGenActive ? Math.Clamp(_fgWindowSize, 1, 4) : 1;
                    window.FeedFrametimes(
                        ftFrames,
                        ftRealFrames,
                        _frameGenActive,
                        ws,
                        FtGraphDelayMs);
                }
            });
        }

        /// <summary>One overlay reading. Runs off the UI thread on a ThreadPool timer:
        /// gathers everything off-thread, then publishes the results to the window in one
        /// dispatcher call.</summary>
        private void OnTick(object state)
        {
            // This check is a cheap early exit. Hide can still land mid-tick, so the dispatcher
            // callback checks IsVisible again.
            if (!IsVisible)
            {
                return;
            }
            // Re-entry guard: a prolonged capture can exceed the 1 s period.
            if (System.Threading.Interlocked.CompareExchange(ref _tickBusy, 1, 0) != 0)
            {
                return;
            }
            // The whole tick runs at BelowNormal so it keeps out of the game's way.
            var savedPriority = System.Threading.Thread.CurrentThread.Priority;
            try
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                OnTickCore();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.Priority = savedPriority;
                System.Threading.Volatile.Write(ref _tickBusy, 0);
            }
        }

        /// <summary>
        /// Builds all text blocks on the timer thread: game detection, the display decision, then
        /// either the full set of readings, pre-start trace upkeep, or grace-expiry cleanup. Locals
        /// that stay null reach the window as null and hide their elements. Everything is then
        /// applied in a single BeginInvoke.
        /// </summary>
        private void OnTickCore()
        {
            string cpuText = null;
            string gpuText = null;
            string gameVramText = null;
            string gameMemIoText = null;
            string gameThreadsText = null;
            string procHeader = null;
            string fpsText = null;
            string infoText = null;
            string analysisText = null;
            float[] cores = null;
            // Per-core detail rows, matched to the sample's core names.
            List<(string, double, string, int)> coreRows = new();
            // Stays null unless displayed with the FPS graph on; SetFpsGraph then receives null.
            double[] fpsGraph = null;
            var bars = new List<(string, double, string, string, int)>();
            var procs = new List<string>();
            // Hide-not-freeze: while nothing is resolved the window hides, below — updating
            // frozen text behind the hide would be pure waste.
            bool display = true;
            try
            {
                var cfg = App.AppData.Options.Overlay;
                // Pinned once: the grace timing below compares against the same "now"
                // the logic saw, so a resolved sighting is never perceived expired.
                var nowUtc = DateTime.UtcNow;
                // Post-increment: the first tick after Show sees 0, so it runs detection
                // immediately.
                var iteration = _tick++;
                // Auto detect = game only (hard gate); manual = any non-excluded foreground.
                if (cfg.AutoGameDetect || cfg.ShowFps)
                {
                    if (cfg.ShowFps)
                    {
                        // Before the detection below, so the presenting check has a monitor.
                        EnsureFps();
                    }
                    // Game detection every other tick.
                    if (iteration % 2 == 0)
                    {
                        _gameDetector ??= new OverlayGameDetector();
                        var fps = _fps;
                        (_gamePid, _gameName, _gameHwnd) = _gameDetector.Detect(
                            cfg.ShowWindowed,
                            fps != null ? new Func<int, bool>(fps.IsPresenting) : null,
                            cfg.IsExcluded);
                        if (_gamePid != 0)
                        {
                            _lastGameSeen = nowUtc;
                            LastGameName = _gameName;
                            // _apiPid makes DetectApi run once per game process instead of every
                            // other tick.
                            if (_gamePid != _apiPid) // API per session — re-detect on a new pid
                            {
                                _apiPid = _gamePid;
                                _gameApi = OverlayGameDetector.DetectApi(_gamePid);
                            }
                        }
                    }
                }
                else
                {
                    // With both auto-detect and FPS off, no game is tracked at all, so the
                    // game-specific blocks stay empty.
                    _gamePid = 0;
                    _gameHwnd = IntPtr.Zero;
                    _gameName = null;
                }
                // Foreground-process exclusion: auto detect off + excluded foreground →
                // nothing shown. Foreground is polled every other tick, and only with at least
                // one exclusion configured. Skipped with auto detect on (the game-only gate
                // already governs).
                if (cfg.AutoGameDetect || cfg.ExcludedApps.Count == 0)
                {
                    _foregroundExcluded = false;
                }
                else if (iteration % 2 == 0)
                {
                    _foregroundExcluded = cfg.IsExcluded(OverlayGameDetector.ForegroundProcessName());
                }
                // Auto-detect shows only with a resolved game. Manual mode shows unless the
                // foreground app is excluded; for example, auto-detect off with an empty exclusion
                // list always displays.
                display = cfg.AutoGameDetect ? _gamePid != 0 : !_foregroundExcluded;
                _display = display;
                if (display)
                {
                    // Game GPU binding: on a multi-GPU box the per-process VRAM counters
                    // name the adapter the game actually uses. Skipped on single-GPU rigs.
                    if (_gpuCount >= 2 && _gamePid != 0)
                    {
                        // Resolution runs only once an earlier sample reported two or more GPUs,
                        // and only with a game.
                        ResolveGameGpu(_gamePid);
                    }
                    // The resolved adapter name is passed only while it belongs to the current
                    // game. After a game switch it is null until ResolveGameGpu binds the new pid.
                    var sample = _monitor.Read(_gamePid != 0 && _gamePid == _gameGpuPid ? _gameGpuName : null);
                    // The count stored here is what the next tick uses to decide whether to
                    // resolve a GPU binding.
                    _gpuCount = sample.GpuCount;
                    LogGpuChoice(sample);
                    cpuText = BuildCpuText(sample);
                    gpuText = BuildGpuText(sample);
                    // Each option picks between the sample's value and an empty default: null
                    // cores and an empty row list clear those collections in the dispatcher
                    // callback.
                    cores = cfg.CpuCores ? sample.CoreLoads : null;
                    coreRows = cfg.CpuCoresText ? BuildCoreRows(sample) : coreRows;
                    if (cfg.GpuGameVram && _gamePid != 0)
                    {
                        gameVramText = BuildGameVram(_gamePid);
                    }
                    OverlayThreadSampler.ProcessSnap procSnap = null;
                    // One snapshot of the game process feeds both the memory/IO line and the
                    // threads block.
                    if ((cfg.GameThreads || cfg.GameMemIo) && _gamePid != 0)
                    {
                        procSnap = OverlayThreadSampler.Read(_gamePid);
                    }
                    // Both are called even without a snapshot, so their previous-reading state is
                    // reset when the option or the game goes away.
                    gameMemIoText = BuildGameMemIo(cfg, procSnap);
                    gameThreadsText = BuildGameThreads(cfg, procSnap);
                    (procHeader, procs) = BuildProcs(cfg);
                    // Turning the bars off also stops any own DPC session at once.
                    if (cfg.DpcBars)
                    {
                        bars = BuildBars();
                    }
                    else
                    {
                        StopOwnDpc();
                    }
                    // BuildFps must run before BuildInfoLine and BuildAnalysisLine: it sets
                    // _frameGenActive, _simFpsCurrent and _fpsCurrent, which both read.
                    fpsText = BuildFps(cfg, RefreshMs);
                    infoText = BuildInfoLine();
                    analysisText = BuildAnalysisLine(cfg, sample);
                    fpsGraph = BuildFpsGraphHistory(cfg);
                }
                else if (cfg.PreStartTraces)
                {
                    // Keep the traces running while nothing is displayed, so the data is
                    // ready when a game starts.
                    if (cfg.ShowFps)
                    {
                        EnsureFps();
                    }
                    if (cfg.DpcBars && !_dpcTabSelected)
                    {
                        // Own the events unless another monitor is active (two drains of one
                        // ETW session would split every event between us).
                        var active = DpcMonitor.ActiveInstance;
                        // The own session is started only when no monitor is active or the active
                        // one is already ours.
                        if (active == null || active == _ownDpc)
                        {
                            EnsureOwnDpc();
                        }
                        // Pumped per tick: no refresh timer pumps the live stats here.
                        _ownDpc?.SnapshotLiveStats();
                    }
                }
                else if (DateTime.UtcNow - _lastGameSeen > GameGracePeriod)
                {
                    // Over grace: release the samplers; the history rebuilds from scratch
                    // on the next session.
                    StopOwnDpc();
                    // Samplers are released only after the grace period, counted from
                    // _lastGameSeen, so a brief loss of the game keeps its history.
                    _procSampler?.Dispose();
                    _procSampler = null;
                    _threadNames?.Dispose();
                    _threadNames = null;
                    _fpsHistCount = 0;
                    _fpsHistNext = 0;
                    // Clearing _apiPid forces DetectApi again for the next game, even if it reuses
                    // the same pid.
                    _gameApi = null;
                    _apiPid = 0;
                    // With FPS on, the monitor keeps running so the presenting check in detection
                    // still works.
                    if (!cfg.ShowFps)
                    {
                        StopFps();
                    }
                }
            }
            catch (Exception ex)
            {
                // One bad tick (a sensor read throwing, say) must not kill the timer —
                // the next tick retries on a now-fresh sample.
                System.Diagnostics.Debug.WriteLine($"Overlay tick failed: {ex.Message}");
                // The error text replaces the CPU line so the failure is visible in the overlay.
                // All other blocks stay null this tick and are hidden.
                cpuText = "AlmeVan overlay — " + ex.Message;
            }

            // Without an application dispatcher there is nothing to publish to, and the tick's
            // results are dropped.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            // The only place where window state changes during a tick. Everything below runs on
            // the UI thread, in dispatcher order.
            dispatcher.BeginInvoke(() =>
            {
                // The overlay may have been closed between gathering and this callback.
                if (!IsVisible)
                {
                    StopOwnDpc();
                    StopFps();
                    return; // closed while the tick was resolving
                }
                // Not displaying means the window is hidden and _wasDisplayed reset, so the next
                // displayed tick counts as a new session and may switch tabs again.
                if (!display)
                {
                    // Game gone (auto) or foreground excluded (manual): hide and stop — the
                    // next tick re-shows from a clean slate.
                    if (_window != null && _window.IsVisible)
                    {
                        _window.Hide();
                        _window.StopFrametimeStream();
                    }
                    _wasDisplayed = false;
                    return;
                }
                // The configured renderer owns a real window: create it lazily and show it
                // only while something is being overlaid.
                SyncRenderer();
                var window = EnsureWindow();
                if (!window.IsVisible)
                {
                    window.Show();
                }

                // Edge-only auto-switch: the first displayed re-show of a session.
                var ac = App.AppData.Options.Overlay;
                // _wasDisplayed is set on the first displayed callback of a session, so
                // RequestSelectOverlayTab fires once per session, not every second.
                if (!_wasDisplayed)
                {
                    _wasDisplayed = true;
                    if (ac.AutoSwitchTab)
                    {
                        Messenger.Instance.RequestSelectOverlayTab();
                    }
                }
                // The whole settings surface is pushed every tick, so option changes show up
                // within a second without any change notification.
                window.Corner = ac.Corner;
                window.SetFontSize(ac.FontSize);
                window.SetContentOpacity(ac.OpacityPercent);
                window.SetFrametimeRefresh(ac.FrametimeRefreshHz);
                window.SetGpuPriority(ac.GpuPriority);
                window.SetFpsText(fpsText); // null hides the element
                window.SetInfoText(infoText);
                window.SetAnalysisText(analysisText);
                window.SetFpsGraph(fpsGraph);
                // The frame stream is stopped whenever FPS or the graph is off; the fast tick then
                // stops feeding it too.
                if (!(ac.ShowFps && ac.FrametimeGraph))
                {
                    window.StopFrametimeStream();
                }
                window.SetCpuText(cpuText);
                window.SetGpuText(gpuText);
                window.SetGameVramText(gameVramText);
                window.SetGameMemIoText(gameMemIoText);
                window.SetGameThreadsText(gameThreadsText);
                // The reconcile calls keep existing collection elements whenever the count is
                // unchanged, so bindings update in place.
                ReconcileBars(window, bars);
                ReconcileCores(window, cores);
                ReconcileCoreDetails(window, coreRows);
                window.SetProcHeader(procHeader);
                ReconcileProcs(window, procs);
                // The anchor is re-read every second, so the overlay follows the game window when
                // it moves or resizes.
                if (_gameHwnd != IntPtr.Zero &&
                    OverlayGameDetector.TryGetClientRectOnScreen(_gameHwnd, out var anchor))
                {
                    window.SetGameAnchor(anchor.Left, anchor.Top, anchor.Right, anchor.Bottom);
                }
                else
                {
                    window.ClearGameAnchor(); // excluded/gone game, or manual mode
                }
                // Position is applied after the anchor is set or cleared, because the anchor feeds
                // the placement.
                window.ApplyPosition();
            });
        }

        /// <summary>Per-tick FPS block building: starts/stops the monitor
        /// to match the settings, then folds the averaged reading into the history ring.
        /// Null text = hide (ShowFps off, no game, or no data yet).</summary>
        private string BuildFps(OverlaySettings cfg, int intervalMs)
        {
            // Hysteresis: a frame-gen session already on stays on down to a smaller gap.
            bool wasFrameGen = _frameGenActive;
            // Cleared before any early return, so frame generation is only reported on a tick that
            // read a valid pair of rates.
            _frameGenActive = false;
            _fpsCurrent = 0;
            // Turning FPS off stops the monitor here, on the same tick.
            if (!cfg.ShowFps)
            {
                StopFps();
                return null;
            }
            // Without a game the monitor is still started, so the presenting check in detection
            // keeps working.
            if (_gamePid == 0)
            {
                EnsureFps();
                return null;
            }
            EnsureFps();
            // intervalMs is the averaging window, equal to the tick period.
            double fps = _fps.ReadFps(_gamePid, intervalMs);
            // No frames yet: _fpsCurrent stays 0, which also turns off the bound and
            // FPS-per-watt figures in BuildAnalysisLine.
            if (fps <= 0)
            {
                return null; // no data yet
            }
            _fpsCurrent = fps;
            double simFps = _fps.ReadSimFps(intervalMs);
            // Hysteresis example: at 120 presented FPS, frame generation turns on only when the
            // rendered rate is below 96 (0.8 × 120), and once on it stays on until the rendered
            // rate reaches 110.4 (0.92 × 120).
            bool frameGen = wasFrameGen ? simFps > 0 && simFps < fps * 0.92
                                        : simFps > 0 && simFps < fps * 0.8;
            _frameGenActive = frameGen;
            // Window size from the game's own ratio (FG 2×, MFG 3×/4×).
            _fgWindowSize = frameGen ? Math.Clamp((int) Math.Round(fps / simFps), 2, 8) : 0;
            _simFpsCurrent = simFps;
            var now = DateTime.UtcNow;
            // With a one-second tick the 450 ms gate passes on every tick, so the 120 slots hold
            // about two minutes of readings.
            if (now - _lastHistPush >= TimeSpan.FromMilliseconds(450))
            {
                _lastHistPush = now;
                _fpsHistory[_fpsHistNext] = fps;
                _fpsHistNext = (_fpsHistNext + 1) % _fpsHistory.Length;
                if (_fpsHistCount < _fpsHistory.Length)
                {
                    _fpsHistCount++;
                }
            }
            // The game name is cut to 14 characters. With an API known the prefix is the API and
            // name, for example "DX12  somegame"; with neither known, only the FPS line is shown.
            string name = _gameName ?? string.Empty;
            if (name.Length > 14)
            {
                name = name[..14];
            }
            string api = string.IsNullOrEmpty(_gameApi) ? name : (name.Length == 0 ? _gameApi : _gameApi + "  " + name);
            // For example, 144 FPS becomes "144 FPS  6.9ms".
            string line = $"{fps:F0} FPS  {1000.0 / fps:F1}ms";
            if (frameGen && _fgWindowSize >= 2)
            {
                // Tiers 3 and up show "MFG n×" capped at 4; a window of 2 shows "FG 2×".
                int tier = Math.Min(_fgWindowSize, 4);
                line += tier >= 3 ? $"  MFG {tier}×" : "  FG 2×";
            }
            return string.IsNullOrEmpty(api) ? line : api + "  " + line;
        }

        /// <summary>Quiet secondary line under the FPS: rendered rate and latency,
        /// only when known. Null hides the element (view convention).</summary>
        private string BuildInfoLine()
        {
            // The rendered part appears only during frame generation. The latency part appears
            // only when the monitor reports a positive value, and reads 0 when the monitor is
            // absent.
            var parts = new List<string>(4);
            if (_frameGenActive && _simFpsCurrent > 0)
            {
                parts.Add($"Rendered {_simFpsCurrent:F0} FPS  {1000.0 / _simFpsCurrent:F1}ms");
            }
            // A null monitor and a zero reading both leave latency out.
            double latMs = _fps?.ReadLatencyMs() ?? 0;
            if (latMs > 0)
            {
                parts.Add($"latency {latMs:F0}ms");
            }
            // The parts are joined with four spaces. With neither part present the method returns
            // null, which hides the line.
            return parts.Count > 0 ? string.Join("    ", parts) : null;
        }

        /// <summary>The analysis block: frame-stat rows and the CPU-vs-GPU-bound call,
        /// FPS per watt and the present mode. Returns null when there is nothing to show.</summary>
        private string BuildAnalysisLine(OverlaySettings cfg, OverlaySample sample)
        {
            // Up to three rows: frame stats, presented stats, and a detail row with the bound
            // call, FPS per watt and present mode.
            var rows = new List<string>(3);
            if (cfg.FrameStats && _fps != null)
            {
                // Stats cover 5000 ms. The flag asks for rendered-frame statistics during frame
                // generation, and the row is then labeled "rendered".
                var stStat = _fps.GetFrameStats(5000, _frameGenActive);
                if (stStat.Valid)
                {
                    rows.Add(FormatStatsRow(stStat, _frameGenActive ? "rendered" : null));
                }
                if (cfg.FrameStatsPresented && _frameGenActive)
                {
                    // The presented row is shown only during frame generation. Its window size is
                    // at least 1 even when _fgWindowSize is 0.
                    var pt = _fps.GetPresentedStats(5000, Math.Max(1, _fgWindowSize));
                    if (pt.Valid)
                    {
                        rows.Add(FormatStatsRow(pt, "presented"));
                    }
                }
            }
            // The verdict subline: the bound call beside the efficiency figure.
            var detail = new List<string>(2);
            // Bound verdict: a GPU load of 95% or more counts as GPU-bound, anything lower as
            // CPU-bound; no GPU load reading means no verdict.
            if (cfg.Bound && _fpsCurrent > 0)
            {
                float? load = sample.GpuLoad;
                if (load != null)
                {
                    detail.Add(load.Value >= 95f ? "GPU-bound" : "CPU-bound");
                }
            }
            if (cfg.FpsPerWatt && _fpsCurrent > 0)
            {
                float? power = sample.GpuPower;
                // Power must exceed 1 W to avoid absurd ratios from idle or zero readings; for
                // example, 120 FPS at 200 W shows "0.60 FPS/W".
                if (power != null && power.Value > 1f)
                {
                    detail.Add($"{_fpsCurrent / power.Value:F2} FPS/W");
                }
            }
            // Present-mode badge.
            if (_fps != null)
            {
                // Tracking is switched every tick to follow the option, even when the badge itself
                // is not shown.
                _fps.SetPresentModeTracking(cfg.PresentMode && cfg.ShowFps);
                if (cfg.PresentMode && cfg.ShowFps && _fpsCurrent > 0)
                {
                    string mode = OverlayFpsMonitor.Describe(_fps.ReadPresentMode());
                    if (mode != null)
                    {
                        detail.Add(mode);
                    }
                }
            }
            if (detail.Count > 0)
            {
                rows.Add(string.Join("    ", detail));
            }
            // The rows are joined with newlines into one text block; with no rows the method
            // returns null, which hides the block.
            return rows.Count > 0 ? string.Join("\n", rows) : null;
        }

        /// <summary>One aligned frame-stats row — the shared column format unifies rendered and
        /// presented rows.</summary>
        private static string FormatStatsRow(OverlayFpsMonitor.FrameStats st, string label)
        {
            // The label is padded to 11 characters, and an empty head is used without a label, so
            // the numeric columns of labeled rows line up.
            string head = label == null ? string.Empty : label.PadRight(11);
            return $"{head}avg {st.Avg,3:F0}  1% {st.Low1,3:F0}  0.1% {st.Low01,3:F0}  smooth {st.Smoothness,3:F0}%";
        }

        /// <summary>Sliding-window average of frame times, per (x, ft) sample; a changed window
        /// size restarts the window. x stays the raw emit time.</summary>
        private List<(double x, double ft)> SlidingAverageFrametimes(List<(double x, double ft)> frames, int size)
        {
            // A size change empties the window so averages never mix samples from two widths.
            if (size != _ftWinSize)
            {
                ResetFrametimeWindow();
                _ftWinSize = size;
            }
            var outList = new List<(double x, double ft)>(frames.Count);
            foreach (var (x, ft) in frames)
            {
                // Full window: the oldest value at the head is swapped for the new one, and the
                // head advances. Filling: the value is appended after the current count.
                if (_ftWinCount == size)
                {
                    _ftWinSum -= _ftWin[_ftWinHead];
                    _ftWin[_ftWinHead] = ft;
                    _ftWinHead = (_ftWinHead + 1) % size;
                    _ftWinSum += ft;
                }
                else
                {
                    _ftWin[(_ftWinHead + _ftWinCount) % size] = ft;
                    _ftWinCount++;
                    _ftWinSum += ft;
                }
                // Output starts only once the window is full. Example with size 2 and frame times
                // 10, 12, 14: nothing is emitted for 10, 11 for 12, then 10 drops out and 13 is
                // emitted for 14.
                if (_ftWinCount == size)
                {
                    outList.Add((x, _ftWinSum / size));
                }
            }
            return outList;
        }

        /// <summary>
        /// A size of 0 matches no real window, so the next SlidingAverageFrametimes call always
        /// reinitializes.
        /// </summary>
        private void ResetFrametimeWindow()
        {
            _ftWinSize = 0;
            _ftWinHead = 0;
            _ftWinCount = 0;
            _ftWinSum = 0;
        }

        /// <summary>Oldest-first copy of the FPS ring for the graph, or null while there is too
        /// little history to draw a line. A fresh array every call.</summary>
        private double[] BuildFpsGraphHistory(OverlaySettings cfg)
        {
            // At least two points are needed to draw a line.
            if (!cfg.ShowFps || !cfg.FpsGraph || _fpsHistCount < 2)
            {
                return null;
            }
            var arr = new double[_fpsHistCount];
            // The start index of the oldest entry. Example: with next = 5 and a full ring of 120,
            // start is 5; with next = 5 and count 3, start is 2. Adding the length keeps the
            // modulo non-negative.
            int start = (_fpsHistNext - _fpsHistCount + _fpsHistory.Length) % _fpsHistory.Length;
            for (int i = 0; i < _fpsHistCount; i++)
            {
                arr[i] = _fpsHistory[(start + i) % _fpsHistory.Length];
            }
            return arr;
        }

        /// <summary>
        /// The field is nulled before Dispose, so the fast tick, which copies _fps first, never
        /// picks up a monitor that is being disposed.
        /// </summary>
        private void StopFps()
        {
            var f = _fps;
            _fps = null;
            f?.Dispose();
        }

        /// <summary>
        /// Start is called on every call, not only on creation; each tick that needs FPS goes
        /// through here.
        /// </summary>
        private OverlayFpsMonitor EnsureFps()
        {
            _fps ??= new OverlayFpsMonitor();
            _fps.Start();
            return _fps;
        }

        /// <summary>
        /// Starts the own DPC monitor on a pool task at BelowNormal priority, unless a live one
        /// already exists. Exceptions from Main are swallowed in the task, which simply completes;
        /// the next call notices and rebuilds.
        /// </summary>
        private void EnsureOwnDpc()
        {
            lock (_dpcLock)
            {
                // A dropped drain task (a throw inside Main) must not leave the overlay
                // stuck without bars — rebuild on the next tick.
                if (_ownDpc != null && _ownDpcTask?.IsCompleted == true)
                {
                    // The dead monitor is detached under the lock, then disposed with any
                    // exception ignored, so rebuilding always proceeds.
                    var dpc = _ownDpc;
                    _ownDpc = null;
                    _ownDpcTask = null;
                    try { dpc.Dispose(); } catch { }
                }
                if (_ownDpc != null)
                {
                    return;
                }
                // The fixed name identifies this overlay's session.
                var monitor = new DpcMonitor("AlmeVanOverlayDpc");
                _ownDpc = monitor;
                // The task captures the local, not the field, so a later StopOwnDpc or rebuild
                // can't redirect it.
                _ownDpcTask = Task.Run(() =>
                {
                    try
                    {
                        System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
                        monitor.Main();
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// The pair is swapped out under the lock, but Dispose runs outside it. A slow dispose
        /// therefore never blocks EnsureOwnDpc, and calling this twice is harmless.
        /// </summary>
        private void StopOwnDpc()
        {
            DpcMonitor dpc;
            lock (_dpcLock)
            {
                dpc = _ownDpc;
                _ownDpc = null;
                _ownDpcTask = null;
            }
            if (dpc == null)
            {
                return;
            }
            try
            {
                dpc.Dispose();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Overlay own-DPC dispose failed: {ex.Message}");
            }
        }

        /// <summary>Main-thread message: DPC tab entered/left. On the DPC tab the app's
        /// own monitor takes over, so ours (if any) stops — never two sessions at once.</summary>
        private void OnMainTabChanged(object selectedTab)
        {
            // Raised by Messenger on main-tab changes. The flag is volatile because the tick
            // thread reads it.
            _dpcTabSelected = selectedTab is DpcMonitoringTabViewModel;
            if (_dpcTabSelected)
            {
                StopOwnDpc();
            }
        }

        /// <summary>Value-diff reconciliation of the bar collection — stable elements
        /// mean the binding updates in place (no rebuild flicker). Buckets pick the
        /// threshold color, never animation.</summary>
        private static void ReconcileBars(IOverlayWindow window, List<(string, double, string, string, int)> bars)
        {
            // A size change rebuilds the collection with fresh elements; otherwise existing
            // elements are updated in place.
            var coll = window.Bars;
            if (bars.Count == 0)
            {
                if (coll.Count > 0)
                {
                    coll.Clear();
                }
                return;
            }
            if (coll.Count != bars.Count)
            {
                coll.Clear();
                for (int i = 0; i < bars.Count; i++)
                {
                    coll.Add(new OverlayBar());
                }
            }
            for (int i = 0; i < bars.Count; i++)
            {
                var value = bars[i];
                var bar = coll[i];
                bar.Label = value.Item1;
                bar.ValueText = value.Item3;
                bar.PeakText = value.Item4;
                // The normalized 0–1 value maps to a width of up to 120; for example, 0.5 gives
                // 60.
                bar.BarPixels = value.Item2 * 120;
                // Bucket 2 or more is critical, 1 is warning, anything else is ok.
                bar.BarBrush = value.Item5 >= 2 ? BrushCrit : value.Item5 == 1 ? BrushWarn : BrushOk;
            }
        }

        /// <summary>Value-diff reconciliation of the per-core CPU bars — same shape as the
        /// metric bars: stable elements so the binding updates height/brush in place.
        /// Height is the normalized load (0-100 → up to 18 DIP); brush uses the
        /// Ok / Warn 70 / Crit 90 thresholds. Null/empty loads clear the collection.</summary>
        private static void ReconcileCores(IOverlayWindow window, float[] loads)
        {
            var coll = window.CoreBars;
            // A null array counts as zero cores and clears the collection.
            int count = loads == null ? 0 : loads.Length;
            if (count == 0)
            {
                if (coll.Count > 0)
                {
                    coll.Clear();
                }
                return;
            }
            if (coll.Count != count)
            {
                // Core topology is fixed for the machine, so this should run once
                // (first displayed tick), not every tick.
                coll.Clear();
                for (int i = 0; i < count; i++)
                {
                    coll.Add(new CoreBar());
                }
            }
            for (int i = 0; i < count; i++)
            {
                // Loads are clamped to 0–100 before scaling. For example, 50% gives a height of 9
                // and the ok brush; 75% gives the warning brush.
                float load = loads[i] < 0f ? 0f : (loads[i] > 100f ? 100f : loads[i]);
                var bar = coll[i];
                bar.BarHeight = load / 100.0 * 18;
                bar.BarBrush = load >= 90f ? BrushCrit : load >= 70f ? BrushWarn : BrushOk;
            }
        }

        /// <summary>Top-process block, refreshed on the overlay tick: the chart label
        /// plus one formatted row per process. The sampler is created lazily and disposed
        /// when the list is switched off.</summary>
        private (string header, List<string> rows) BuildProcs(OverlaySettings cfg)
        {
            // Switching the list off disposes the sampler, and an empty row list clears the
            // collection in ReconcileProcs.
            if (!cfg.ProcessList)
            {
                _procSampler?.Dispose();
                _procSampler = null;
                return (null, new List<string>());
            }
            // Sort follows the setting ("TOP GPU" replaces "TOP CPU").
            bool byGpu = cfg.ProcessSort == OverlayProcessSort.Gpu;
            _procSampler ??= new OverlayProcessSampler();
            // ProcessCount sets how many rows Sample returns; byGpu picks the sort key.
            var top = _procSampler.Sample(cfg.ProcessCount, byGpu);
            var rows = new List<string>(top.Count);
            foreach (var p in top)
            {
                // Names truncated here so row widths stay uniform in the monospace font.
                string name = p.Name.Length > 14 ? p.Name[..14] : p.Name;
                // The name is left-aligned in 14 characters, and CPU and GPU percentages are
                // right-aligned in 4.
                rows.Add($"{name,-14} CPU{p.Cpu,4:F0}%  GPU{p.Gpu,4:F0}%");
            }
            // The header is null when there are no rows, which hides it.
            return (rows.Count > 0 ? (byGpu ? "TOP GPU" : "TOP CPU") : null, rows);
        }

        /// <remarks>
        /// ObservableCollection Add/Clear must happen on the UI thread. Every caller is
        /// inside the dispatcher-invoked block, and nothing here opens its own
        /// asynchronous continuation.
        /// </remarks>
        private static void ReconcileProcs(IOverlayWindow window, List<string> rows)
        {
            // Same index-stable pattern as the bars: the text is set on existing elements, and the
            // collection is rebuilt only when the row count changes.
            var coll = window.Procs;
            if (rows.Count == 0)
            {
                if (coll.Count > 0)
                {
                    coll.Clear();
                }
                return;
            }
            if (coll.Count != rows.Count)
            {
                coll.Clear();
                for (int i = 0; i < rows.Count; i++)
                {
                    coll.Add(new OverlayProc());
                }
            }
            for (int i = 0; i < rows.Count; i++)
            {
                coll[i].Text = rows[i];
            }
        }

        /// <summary>
        /// Each field appears only when its option is on and the sample has a value. The pattern
        /// match skips nulls.
        /// </summary>
        private static string BuildCpuText(OverlaySample s)
        {
            var o = App.AppData.Options.Overlay;
            var parts = new List<string>(4);
            if (o.CpuLoad && s.CpuLoad is float load) parts.Add($"{load,3:F0}%");
            if (o.CpuTemp && s.CpuTemp is float temp) parts.Add($"{temp:F0}°C");
            if (o.CpuClock && s.CpuClockMhz is float mhz) parts.Add($"{mhz:F0}MHz");
            if (o.CpuPower && s.CpuPower is float pw) parts.Add($"{pw:F0}W");
            // No parts yields an empty string rather than null; the window receives "" for this
            // block.
            return parts.Count > 0 ? "CPU  " + string.Join("  ", parts) : string.Empty;
        }

        /// <summary>
        /// Builds up to two rows: the header with load, clock, power and VRAM, then a "Temp" row
        /// holding temperature and hot spot.
        /// </summary>
        private static string BuildGpuText(OverlaySample s)
        {
            var o = App.AppData.Options.Overlay;
            var parts = new List<string>(5);
            if (o.GpuLoad && s.GpuLoad is float load) parts.Add($"{load,3:F0}%");
            // Temp + hot spot pair on a second row.
            var tempParts = new List<string>(2);
            if (o.GpuTemp && s.GpuTemp is float temp) tempParts.Add($"{temp:F0}°C");
            if (o.GpuHotSpot && s.GpuHotSpot is float hot) tempParts.Add($"hot spot {hot:F0}°C");
            if (o.GpuClock && s.GpuClockMhz is float mhz) parts.Add($"{mhz:F0}MHz");
            if (o.GpuPower && s.GpuPower is float pw) parts.Add($"{pw:F0}W");
            if (o.GpuVram)
            {
                // Both VRAM values are in MB and shown in GB. For example, 6144 used of 8192 total
                // gives "6.0/8.0GB"; without a total only the used figure is shown.
                if (s.VramUsedMb is float used && s.VramTotalMb is float total)
                    parts.Add($"{used / 1024f:F1}/{total / 1024f:F1}GB");
                else if (s.VramUsedMb is float usedOnly)
                    parts.Add($"{usedOnly / 1024f:F1}GB");
            }

            // Both rows share the header width so the pairs line up.
            string header = o.GpuName && !string.IsNullOrEmpty(s.GpuName) ? ShortGpuName(s.GpuName) : "GPU";
            // The column width is the header length, at least 4. For example, header "RTX 4070"
            // gives width 8, so "Temp" is padded to 8 and both rows' values start in the same
            // column.
            int width = Math.Max(header.Length, 4); // "Temp" is the shortest header width
            var rows = new List<string>(2);
            if (parts.Count > 0)
            {
                rows.Add(header.PadRight(width) + "  " + string.Join("  ", parts));
            }
            if (tempParts.Count > 0)
            {
                rows.Add("Temp".PadRight(width) + "  " + string.Join("   ", tempParts));
            }
            return string.Join("\n", rows);
        }

        /// <summary>
        /// Strips a known vendor prefix case-insensitively, for example "NVIDIA GeForce RTX 4070"
        /// becomes "RTX 4070"; other names are only trimmed.
        /// </summary>
        private static string ShortGpuName(string name)
        {
            // Longer prefixes come before their shorter forms ("NVIDIA GeForce " before "NVIDIA
            // "), because the first match wins.
            string[] vendorPrefixes =
            {
                "NVIDIA GeForce ", "NVIDIA ", "AMD Radeon ", "AMD ", "Intel(R) ", "Intel "
            };
            foreach (var p in vendorPrefixes)
            {
                // A name equal to the prefix alone is left whole rather than reduced to an empty
                // string.
                if (name.StartsWith(p, StringComparison.OrdinalIgnoreCase) && name.Length > p.Length)
                {
                    return name[p.Length..].Trim();
                }
            }
            return name.Trim();
        }

        /// <summary>Which GPU the game is on: the adapter holding the most dedicated memory for
        /// the game's pid, read from the Windows "GPU Process Memory" perf counters and named
        /// through the DXGI adapter list. Refreshed at most every <see cref="GameGpuRefresh"/>
        /// per pid. Also records a per-GPU diagnostic for the log.</summary>
        private void ResolveGameGpu(int pid)
        {
            // A resolve for the same pid is skipped within 15 s of the last attempt; a new pid
            // resolves immediately.
            if (pid == _gameGpuPid && Stopwatch.GetElapsedTime(_gameGpuTicks) < GameGpuRefresh)
            {
                return;
            }
            // The pid and timestamp are recorded before the work, so a failed or empty resolve
            // also waits the full refresh period before retrying.
            if (pid != _gameGpuPid)
            {
                _gameGpuName = null;
            }
            _gameGpuPid = pid;
            _gameGpuTicks = Stopwatch.GetTimestamp();
            try
            {
                // The adapter map is built once per process and shared through the static field.
                adapterNames ??= BuildAdapterNames();
                if (!PerformanceCounterCategory.Exists("GPU Process Memory"))
                {
                    return;
                }
                // The trailing underscore keeps, for example, pid 12 from matching the instances
                // of pid 123.
                string prefix = "pid_" + pid + "_";
                string best = null;
                double bestValue = 0;
                var diag = new StringBuilder();
                foreach (var instance in new PerformanceCounterCategory("GPU Process Memory").GetInstanceNames())
                {
                    if (instance.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    // The dedicated ("Local Usage") bytes of each adapter instance for this pid.
                    double dedicated = ReadRawBytes("GPU Process Memory", "Local Usage", instance);
                    string gpuName = AdapterNameFor(instance) ?? instance;
                    diag.Append($"  {gpuName} : {dedicated / (1024.0 * 1024.0):F0} Mo dédiés au jeu\n");
                    // Strictly greater: zero usage never wins, and on a tie the first instance
                    // enumerated is kept.
                    if (dedicated > bestValue)
                    {
                        bestValue = dedicated;
                        best = instance;
                    }
                }
                // The diagnostic is stored even when no adapter wins, so the log shows what was
                // seen.
                _gameGpuVramDiag = diag.ToString().TrimEnd('\n');
                // With no winner, _gameGpuName keeps its previous value.
                if (best == null)
                {
                    return;
                }
                // The winning instance is mapped to an adapter description through its LUID key;
                // with no key match the name is left unchanged.
                foreach (var kv in adapterNames)
                {
                    if (best.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        _gameGpuName = kv.Value;
                        return;
                    }
                }
            }
            catch
            {
                // Leave the fallback in place; the binding just won't switch.
            }
        }

        /// <summary>Adapter name for a counter instance, matched by its luid_ key; null when
        /// no adapter matches.</summary>
        private static string AdapterNameFor(string instance)
        {
            // Returns null before the map exists; the caller then shows the raw instance name.
            if (adapterNames == null)                                                                              return null;
            foreach (var kv in adapterNames)
            {
                if (instance.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return kv.Value;
                }
            }
            return null;
        }

        /// <summary>One log entry on every GPU choice change for a game on a multi-GPU
        /// machine, once the game's GPU binding has been resolved.</summary>
        private void LogGpuChoice(OverlaySample sample)
        {
            // Logging needs two or more GPUs, a game, and a binding resolved for that same game
            // with its diagnostic recorded.
            if (sample.GpuCount < 2 || _gamePid == 0 || _gameGpuPid != _gamePid || _gameGpuVramDiag == null)
            {
                return;
            }
            // Deduplicated on the pid and the displayed GPU name, so each change produces one
            // entry.
            if (_gamePid == _loggedGpuPid && sample.GpuName == _loggedGpuName)
            {
                return;
            }
            // The pair is recorded before the message is built, so this combination is never
            // logged twice.
            _loggedGpuPid = _gamePid;
            _loggedGpuName = sample.GpuName;
            var messages = new List<string>
            {
                $"Overlay multi-GPU — jeu PID {_gamePid} ({_gameName}) : carte du jeu (VRAM) = {_gameGpuName ?? "inconnue"}, carte affichée = {sample.GpuName}",
            };
            if (!string.IsNullOrEmpty(_gameGpuVramDiag))
            {
                messages.Add("VRAM du jeu par carte :");
                messages.AddRange(_gameGpuVramDiag.Split('\n'));
            }
            messages.Add("Capteurs par carte (LibreHardwareMonitor) :");
            // Appends the monitor's per-GPU sensor description after the VRAM lines, all in one
            // log call.
            messages.AddRange(_monitor.DescribeGpus()); // shared with the menu's diagnostic expander
            NewLogs.AddMessages(LogEntry.ActionType.Specs, messages);
        }

        /// <summary>Adapter LUID key (perf-counter instance format luid_0xHIGH_0xLOW) →
        /// adapter description, for every hardware DXGI adapter.</summary>
        private static Dictionary<string, string> BuildAdapterNames()
        {
            // Keys are compared case-insensitively, matching the case-insensitive IndexOf used by
            // the lookups.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var desc in DxgiAdapter3.EnumerateAdapterDescs())
            {
                if ((desc.Flags & 2u) != 0u) // software adapter
                {
                    continue;
                }
                // The key is formatted the same way as the LUID inside counter instance names.
                // HighPart is cast to uint so a negative high part prints as 8 hex digits instead
                // of with a sign.
                string key = $"luid_0x{(uint) desc.AdapterLuid.HighPart:X8}_0x{desc.AdapterLuid.LowPart:X8}";
                // Trailing NUL characters from the fixed-size description buffer are removed; a
                // null description becomes an empty name.
                map[key] = (desc.Description ?? string.Empty).TrimEnd('\0');
            }
            return map;
        }

        /// <summary>Game VRAM line. Dedicated memory is trusted only when it is plausible against
        /// the system's dedicated usage; otherwise the larger figure is shown as shared.</summary>
        private static string BuildGameVram(int pid)
        {
            // Both values are in MB; the pair (0, 0) covers a missing category as well as read
            // errors.
            var (local, shared) = ReadGameVram(pid);
            if (local <= 0 && shared <= 0)
            {
                return null;
            }
            // The system-wide dedicated usage, converted from bytes to MB.
            double systemDedicatedMb = SystemVramReader.GetSystemDedicatedUsageBytes(null) / (1024.0 * 1024.0);
            // Example: with 8000 MB of system dedicated usage, a game figure of 6000 MB passes (at
            // most 9600) and is shown as dedicated; 12000 MB fails and falls to the shared line
            // below.
            if (systemDedicatedMb > 0 && local <= systemDedicatedMb * 1.2)
            {
                string text = $"Game VRAM   dedicated {local / 1024:F1} GB";
                // Shared memory is appended only from 50 MB up.
                if (shared >= 50)
                {
                    text += $"   shared {shared / 1024:F1} GB";
                }
                return text;
            }
            double total = Math.Max(local, shared);
            // Written as !(total > 0) so a NaN total also returns null.
            if (!(total > 0))
            {
                return null;
            }
            return $"Game VRAM   shared {total / 1024:F1} GB";
        }

        /// <summary>Game RAM line: working set, plus I/O rate and hard faults per second
        /// once a previous reading of the same game exists.</summary>
        private string BuildGameMemIo(OverlaySettings cfg, OverlayThreadSampler.ProcessSnap snap)
        {
            // Without the option or a snapshot, _ioPid is zeroed, so the next reading is treated
            // as a first reading with no rate.
            if (!cfg.GameMemIo || snap == null)
            {
                _ioPid = 0;
                return null;
            }
            // Elapsed time is counted only when the previous reading belongs to the same game;
            // otherwise it is 0 and no rates are shown.
            long now = Stopwatch.GetTimestamp();
            double elapsedSec = _ioPid == _gamePid && _ioPrevTicks != 0
                ? Stopwatch.GetElapsedTime(_ioPrevTicks, now).TotalSeconds
                : 0;
            long ioBytes = snap.IoReadBytes + snap.IoWriteBytes;
            string text = $"Game RAM   {snap.WorkingSetBytes / (1024.0 * 1024.0 * 1024.0):F1} GB";
            // Readings less than 0.2 s apart are too close for a stable rate, so only the working
            // set is shown.
            if (elapsedSec > 0.2)
            {
                // Read and write bytes are combined. A drop, such as a counter reset, is clamped
                // to 0. For example, 200 MB over 2 s gives "IO 100 MB/s".
                double ioMbPerSec = Math.Max(0, (double) (ioBytes - _ioPrevBytes)) / (1024.0 * 1024.0) / elapsedSec;
                // The comparison is done first because the counters are uint: subtracting a larger
                // previous value would wrap around instead of going negative.
                double faultsPerSec = snap.HardFaultCount > _ioPrevFaults
                    ? (snap.HardFaultCount - _ioPrevFaults) / elapsedSec
                    : 0;
                text += $"   IO {ioMbPerSec:F0} MB/s   faults {faultsPerSec:F0}/s";
                // From 50 hard faults per second the line gets a warning mark.
                if (faultsPerSec >= 50)
                {
                    text += " ⚠";
                }
            }
            // The baseline is saved on every call, including the first, so the next tick can
            // compute rates.
            _ioPrevBytes = ioBytes;
            _ioPrevFaults = snap.HardFaultCount;
            _ioPrevTicks = now;
            _ioPid = _gamePid;
            return text;
        }

        /// <summary>Game threads block: thread count, then the main, present and Reflex threads
        /// and the busiest others by CPU share since the previous tick, up to
        /// <see cref="GameThreadRowsCap"/> rows.</summary>
        private string BuildGameThreads(OverlaySettings cfg, OverlayThreadSampler.ProcessSnap snap)
        {
            // Any missing input clears the per-thread baseline; only turning the option itself off
            // also releases the name tracker.
            if (!cfg.GameThreads || snap == null || snap.Threads.Count == 0)
            {
                _thrPrev.Clear();
                _thrPid = 0;
                if (!cfg.GameThreads)
                {
                    _threadNames?.Dispose();
                    _threadNames = null;
                }
                return null;
            }
            // Track with null starts following this pid before the rows are known; the row tids
            // are passed later in the method.
            if (cfg.GameThreadNames)
            {
                _threadNames ??= new OverlayThreadNames();
                _threadNames.Track(_gamePid, null);
            }
            else
            {
                _threadNames?.Dispose();
                _threadNames = null;
            }
            var threads = snap.Threads;
            long now = Stopwatch.GetTimestamp();
            double elapsedMs = _thrPid == _gamePid && _thrPrevTicks != 0
                ? Stopwatch.GetElapsedTime(_thrPrevTicks, now).TotalMilliseconds
                : 0;
            // Main thread: the oldest one with a known creation time.
            long oldest = long.MaxValue;
            // Threads with an unknown creation time (0) are skipped. If every thread is unknown,
            // mainTid stays 0 and no row is tagged main.
            int mainTid = 0;
            foreach (var t in threads)
            {
                if (t.CreateTime != 0 && t.CreateTime < oldest)
                {
                    oldest = t.CreateTime;
                    mainTid = t.Tid;
                }
            }
            // The current CPU times become the next tick's baseline; pctByTid keeps a share for
            // every thread, including those below the minimum.
            var current = new Dictionary<int, long>(threads.Count);
            var pctByTid = new Dictionary<int, double>(threads.Count);
            var busy = new List<(int tid, double pct)>(GameThreadRowsCap);
            foreach (var t in threads)
            {
                current[t.Tid] = t.CpuTime100ns;
                // Example: CPU time is in 100 ns units, so a delta of 5,000,000 is 500 ms; over
                // 1000 ms elapsed that is 50%. The result is capped at 100%.
                if (elapsedMs > 200 && _thrPrev.TryGetValue(t.Tid, out long prev))
                {
                    double pct = Math.Min((t.CpuTime100ns - prev) / 10000.0 / elapsedMs * 100.0, 100.0);
                    pctByTid[t.Tid] = pct;
                    if (pct >= GameThreadMinPct)
                    {
                        busy.Add((t.Tid, pct));
                    }
                }
            }
            // The baseline is replaced even when no rows are returned, so the next tick has a
            // valid delta.
            _thrPrev = current;
            _thrPrevTicks = now;
            _thrPid = _gamePid;
            // The first sample of a game, or a gap under 200 ms, produces only a baseline and
            // hides the block.
            if (elapsedMs <= 200)
            {
                return null;
            }
            // Busiest first, so the fill loop below takes the top threads until the cap.
            busy.Sort((a, b) => b.pct.CompareTo(a.pct));
            // These tids come from the frame monitor; 0 means unknown or no monitor.
            int presentTid = _fps?.PresentThreadId ?? 0;
            int simTid = _fps?.SimThreadId ?? 0;
            // Without a known present thread, the busiest non-main thread is the render guess.
            int renderGuessTid = 0;
            // The render guess is made only when the present thread is unknown, and it is the
            // busiest thread that is not the main thread.
            if (presentTid == 0)
            {
                foreach (var (tid, _) in busy)
                {
                    if (tid != mainTid)
                    {
                        renderGuessTid = tid;
                        break;
                    }
                }
            }
            var sb = new StringBuilder(192);
            // The header holds the game name (or "Game") and the total thread count.
            sb.Append(string.IsNullOrEmpty(_gameName) ? "Game" : _gameName).Append("   ").Append(threads.Count).Append(" threads");
            var shown = new HashSet<int>();
            var lines = new List<(int tid, double pct)>(GameThreadRowsCap);
            // Adds a tagged thread once. It must still exist in this snapshot; a thread with no
            // previous reading shows 0%.
            void ShowTagged(int tid)
            {
                if (tid == 0 || shown.Contains(tid) || !current.ContainsKey(tid))
                {
                    return;
                }
                shown.Add(tid);
                lines.Add((tid, pctByTid.TryGetValue(tid, out double pct) ? pct : 0));
            }
            // Tagged threads always come first (main, present, Reflex), even when idle; the
            // busiest others fill the remaining rows.
            ShowTagged(mainTid);
            ShowTagged(presentTid);
            ShowTagged(simTid);
            // shown.Add returns false for a tid already listed, so tagged threads are not
            // repeated.
            for (int i = 0; i < busy.Count && shown.Count < GameThreadRowsCap; i++)
            {
                var (tid, pct) = busy[i];
                if (shown.Add(tid))
                {
                    lines.Add((tid, pct));
                }
            }
            // The tracker is given exactly the tids being shown, so it only resolves names that
            // will be displayed.
            _threadNames?.Track(_gamePid, lines.ConvertAll(l => l.tid));
            // Pads names to the longest one shown; with no names the width stays 0 and the name
            // column is left out.
            int nameWidth = 0;
            foreach (var (tid, _) in lines)
            {
                nameWidth = Math.Max(nameWidth, _threadNames?.GetName(tid)?.Length ?? 0);
            }
            foreach (var (tid, pct) in lines)
            {
                AppendThreadRow(sb, tid, _threadNames?.GetName(tid), nameWidth, pct, mainTid, presentTid, simTid, renderGuessTid);
            }
            return sb.ToString();
        }

        /// <summary>One thread row: TID, optional name, CPU share and its role tags.</summary>
        private static void AppendThreadRow(StringBuilder sb, int tid, string name, int nameWidth, double pct,
            int mainTid, int renderTid, int simTid, int renderGuessTid)
        {
            // A thread can carry several tags, joined with "·". The render guess is added only
            // when no other tag applies.
            var tags = new List<string>(3);
            if (tid == mainTid)
            {
                tags.Add("main");
            }
            if (tid == renderTid)
            {
                tags.Add("present");
            }
            if (tid == simTid)
            {
                tags.Add("reflex");
            }
            if (tags.Count == 0 && tid == renderGuessTid)
            {
                tags.Add("render?");
            }
            // The tid is padded to 6 characters so the following columns line up.
            sb.Append('\n').Append(" TID ").Append(tid.ToString().PadRight(6)).Append(' ');
            if (nameWidth > 0)
            {
                sb.Append((name ?? string.Empty).PadRight(nameWidth)).Append(' ');
            }
            // A share of 95% or more marks the thread as saturated.
            sb.Append($"{pct,3:F0}%").Append(pct >= 95 ? " ⚠" : string.Empty);
            if (tags.Count > 0)
            {
                sb.Append(" (").Append(string.Join("·", tags)).Append(')');
            }
        }

        /// <summary>The game's local (dedicated) and shared GPU memory in MB, summed over its
        /// "GPU Process Memory" counter instances; (0, 0) when unavailable.</summary>
        private static (double local, double shared) ReadGameVram(int pid)
        {
            // Sums over every adapter instance of the pid, so a game using two GPUs is counted in
            // full. Any exception gives (0, 0).
            try
            {
                if (!PerformanceCounterCategory.Exists("GPU Process Memory"))
                {
                    return (0, 0);
                }
                // Same pid prefix as ResolveGameGpu; the trailing underscore keeps pid 12 from
                // matching pid 123.
                string prefix = "pid_" + pid + "_";
                double local = 0;
                double shared = 0;
                foreach (var instance in new PerformanceCounterCategory("GPU Process Memory").GetInstanceNames())
                {
                    if (instance.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    local += ReadRawBytes("GPU Process Memory", "Local Usage", instance);
                    shared += ReadRawBytes("GPU Process Memory", "Shared Usage", instance);
                }
                // Bytes are converted to MB here; BuildGameVram divides by 1024 again for GB.
                return (local / (1024.0 * 1024.0), shared / (1024.0 * 1024.0));
            }
            catch
            {
                return (0, 0);
            }
        }

        /// <summary>One performance-counter raw value in bytes; 0 when negative or unreadable.</summary>
        private static double ReadRawBytes(string category, string counter, string instance)
        {
            // A counter is created and disposed per call. The raw value is used as is, without
            // sampling two readings.
            try
            {
                using var pc = new PerformanceCounter(category, counter, instance);
                long raw = pc.RawValue;
                return raw > 0 ? raw : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>Per-core detail rows from the sample's core loads: (label, normalized load,
        /// display text, brush bucket) per core.</summary>
        private static List<(string, double, string, int)> BuildCoreRows(OverlaySample sample)
        {
            // Produces one tuple per core: label, load as 0–1, display text, and bucket 0–2 for
            // ok, warning or critical.
            var rows = new List<(string, double, string, int)>();
            float[] loads = sample.CoreLoads;
            string[] names = sample.CoreNames;
            if (loads == null || loads.Length == 0)
            {
                return rows;
            }

            for (int i = 0; i < loads.Length; i++)
            {
                // Clamped to 0–100 first. For example, 92% gives 0.92, "92%" and bucket 2; 75%
                // gives bucket 1.
                float load = loads[i] < 0f ? 0f : (loads[i] > 100f ? 100f : loads[i]);
                // With no sensor name for index i, the label is "Core i+1" counted from 1.
                string label = names != null && i < names.Length ? CoreLabel(names[i]) : $"Core {i + 1}";
                int bucket = load >= 90f ? 2 : load >= 70f ? 1 : 0;
                rows.Add((label, load / 100.0, $"{load,3:F0}%", bucket));
            }
            return rows;
        }

        /// <summary>Short label for a per-core or per-thread sensor name: drops '#' and
        /// shortens " Thread " to "-T".</summary>
        private static string CoreLabel(string sensorName)
        {
            // For example, "CPU Core #3 Thread #1" becomes "CPU Core 3 Thread 1" once '#' is
            // removed, then "CPU Core 3-T1".
            return sensorName.Replace("#", string.Empty).Replace(" Thread ", "-T", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Value-diff reconciliation of the per-core detail rows. Same stable-instance
        /// pattern as the bar collection: rows are reused by index across ticks.</summary>
        private static void ReconcileCoreDetails(IOverlayWindow window, List<(string, double, string, int)> rows)
        {
            // Uses the same OverlayBar element type as the DPC bars, filled by index.
            var coll = window.CoreDetails;
            if (rows.Count == 0)
            {
                if (coll.Count > 0)
                {
                    coll.Clear();
                }
                return;
            }
            if (coll.Count != rows.Count)
            {
                coll.Clear();
                for (int i = 0; i < rows.Count; i++)
                {
                    coll.Add(new OverlayBar());
                }
            }
            for (int i = 0; i < rows.Count; i++)
            {
                var (label, normalized, display, bucket) = rows[i];
                var bar = coll[i];
                bar.Label = label;
                bar.ValueText = display;
                // The 0–1 load maps to a width of up to 100, against 120 for the DPC bars.
                bar.BarPixels = normalized * 100;
                bar.BarBrush = bucket >= 2 ? BrushCrit : bucket == 1 ? BrushWarn : BrushOk;
            }
        }

        /// <summary>A frozen solid brush, safe to share across threads.</summary>
        private static System.Windows.Media.Brush Freeze(byte r, byte g, byte b)
        {
            // A frozen brush can be read from any thread, which is why one instance can be shared
            // by every window and tick.
            var brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }

        /// <summary>DPC bars with the main app's DPC warning/critical thresholds
        /// (Ok/Warn/Crit per event type).</summary>
        private List<(string, double, string, string, int)> BuildBars()
        {
            // Builds the four DPC bars from whichever monitor owns the events. The app's active
            // monitor comes first, nothing while the DPC tab is open, and otherwise this overlay's
            // own monitor, pumped here.
            var bars = new List<(string, double, string, string, int)>(BarOrder.Length);
            List<LiveCategoryStat> stats;
            // An active monitor that is not ours means the app is already running a session, so
            // ours stops and the app's stats are reused.
            var active = DpcMonitor.ActiveInstance;
            if (active != null && active != _ownDpc)
            {
                // The app monitors — use its live stats.
                StopOwnDpc();
                stats = active.LatestLiveStats;
            }
            else if (_dpcTabSelected)
            {
                // The DPC tab is open: leave the session to the app.
                StopOwnDpc();
                // No stats means an empty list, which clears the bars in ReconcileBars.
                stats = null;
            }
            else
            {
                // EnsureOwnDpc runs first so a dead monitor is rebuilt before its stats are read.
                EnsureOwnDpc();
                // Pumped per tick: no other timer pumps our own monitor.
                stats = _ownDpc?.SnapshotLiveStats();
                // Nothing reads this list here: keep it from growing for the whole session.
                if (_ownDpc?.ThresholdEvents2 is { Count: > 256 } raw)
                {
                    raw.Clear();
                }
            }
            // No stats gives an empty list, which clears the bars.
            if (stats == null || stats.Count == 0)
            {
                return bars;
            }
            // The thresholds come from the app's DPC options, so the bars use the same warning and
            // critical levels as the DPC tab.
            var dpc = App.AppData.Options.Dpc;
            foreach (var type in BarOrder)
            {
                var stat = stats.Find(s => s.EventType == type);
                // A missing Interrupt, DPC or TimerDPC stat still shows a bar at 0; only
                // ThreadedDPC is omitted.
                if (stat == null && type == "ThreadedDPC")
                {
                    continue; // no threaded bar while the event type is empty
                }
                double latest = stat?.Current ?? 0;
                double peak = stat?.Max ?? 0;
                // TimerDPC and Interrupt have their own thresholds; every other type uses the DPC
                // pair.
                var (warn, crit) = type switch
                {
                    "TimerDPC" => (dpc.TimerDpcWarning, dpc.TimerDpcCritical),
                    "Interrupt" => (dpc.InterruptWarning, dpc.InterruptCritical),
                    _ => (dpc.DpcWarning, dpc.DpcCritical),
                };
                // Width scale: the critical threshold, 1 ms fallback at 0.
                const double minScale = 1000;
                // Example: with a critical threshold of 500 µs, a latest value of 250 gives 0.5
                // and values of 500 or more fill the bar.
                double scale = crit > 0 ? crit : minScale;
                double normalized = latest <= 0 ? 0 : Math.Min(latest / scale, 1.0);
                int bucket = latest >= crit ? 2 : latest >= warn ? 1 : 0;
                // Optional driver suffix on the peak part.
                string driver = stat?.Driver;
                // The peak is shown after the current value, followed by the driver name when the
                // stat has one.
                string maxText = string.IsNullOrEmpty(driver)
                    ? $"  pk {peak:F0}"
                    : $"  pk {peak:F0} {driver}";
                // The tuple holds type label, width fraction, current µs text, peak text and color
                // bucket, in the order ReconcileBars reads them.
                bars.Add((type, normalized, $"{latest:F0}µs", maxText, bucket));
            }
            return bars;
        }

        public void Dispose()
        {
            if (_disposed)  /* double-dispose guard */
                return;
            _disposed = true;
            // Unsubscribing first keeps a late tab change from restarting or stopping DPC work
            // during teardown.
            Messenger.Instance.TabChanged -= OnMainTabChanged;
            // The timers are disposed rather than parked; a callback already running may still
            // finish.
            _timer?.Dispose();
            _timer = null;
            _fastTimer?.Dispose();
            _fastTimer = null;
            _procSampler?.Dispose();
            _procSampler = null;
            _threadNames?.Dispose();
            _threadNames = null;
            // The own DPC session and the frame monitor are released the same way as in Hide.
            StopOwnDpc();
            StopFps();
            try
            {
                // Unregistering is skipped when no handle was obtained, and errors are only logged
                // so the window still gets disposed.
                if (_hotkeyHwnd != IntPtr.Zero)
                {
                    UnregisterHotKey(_hotkeyHwnd, HotkeyId);
                }
                _hotkeySource?.RemoveHook(HotkeyHook);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Overlay hotkey teardown failed: {ex.Message}");
            }
            // The window goes last, after the timers that feed it are gone.
            _window?.Dispose();
            _window = null;
        }
    }
}
