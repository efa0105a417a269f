/*
 * Renders a performance panel on a dedicated STA dispatcher thread. Callers on any thread set text
 * fields, bar collections and options. ApplyPosition then snapshots them into an immutable Frame
 * and posts it to the overlay thread. There Render measures the panel, paints it through the
 * drawing helper and places it in a screen or game-window corner. Frametime samples arrive
 * separately through FeedFrametimes: each GraphStream buffers them, a DispatcherTimer releases
 * them after a delay, and each tick repaints only the graph boxes while the cached frame, size and
 * scale labels still match. The surface is created lazily on the first visible render, and a
 * failure there stops all drawing for good.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Vortice;
using Vortice.Direct2D1;
using AlmeVan.Data.Controls;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.Views;

/// <summary>
/// In-game overlay (FPS counter, frame-time graphs, CPU/GPU lines, DPC ranking).
/// Drawn on its own STA thread; every settings change ends with an explicit <c>Render()</c>.
/// </summary>
public sealed class OverlayView : IOverlayWindow, IDisposable
{
    /// <summary>
    /// These collections are read only when ApplyPosition copies them to arrays, so changes to them
    /// show nothing until the next ApplyPosition call.
    /// </summary>
    public ObservableCollection<OverlayBar> Bars { get; } = [];
    public ObservableCollection<CoreBar> CoreBars { get; } = [];
    public ObservableCollection<OverlayBar> CoreDetails { get; } = [];
    public ObservableCollection<OverlayProc> Procs { get; } = [];

    /// <summary>
    /// Layout sizes are in logical units; Render multiplies by dpi/96 to get device pixels.
    /// ScreenMargin serves both as the gap from the screen edge and as extra panel height in
    /// Measure.
    /// </summary>
    private const float PanelPadX = 10f;
    private const float PanelPadY = 6f;
    private const float PanelRadius = 6f;
    private const float ScreenMargin = 12f;

    private const float GraphBoxWidth = 300f;
    private const float GraphBoxHeight = 56f;
    private const float GraphGutterWidth = 40f;
    /// <summary>
    /// The curve gets 300 - 40 = 260 logical units; the gutter on the right holds the scale labels.
    /// </summary>
    private const float GraphPlotWidth = GraphBoxWidth - GraphGutterWidth;

    private const float CoreBarWidth = 5f;
    private const float CoreBarHeight = 18f;
    private const float CoreBarGap = 2f;
    private const float CoreLabelWidth = 86f;
    private const float CoreTrackWidth = 100f;
    private const float CoreTrackHeight = 8f;
    private const float DpcLabelWidth = 72f;
    private const float DpcTrackWidth = 120f;
    private const float DpcTrackHeight = 9f;
    private const float BarValueGap = 8f;

    /// <summary>
    /// Fixed text sizes for the secondary lines; the FPS, CPU and GPU lines use the adjustable
    /// Frame.FontSize instead.
    /// </summary>
    private const double SizeInfo = 12;
    private const double SizeGame = 13;
    private const double SizeThreads = 11;
    private const double SizeProc = 13;
    private const double SizeProcHeader = 11;
    private const double SizeGraphLabel = 10;

    /// <summary>
    /// Colours are packed ARGB with alpha in the top byte, the same layout Argb builds from a WPF
    /// brush.
    /// </summary>
    private const uint ColorPanel = 0xB3000000;

    private const uint ColorFps = 0xFFE6CB23;
    private const uint ColorInfo = 0xFFB0B0B0;
    private const uint ColorCpuGpu = 0xFF69B9AC;
    private const uint ColorGame = 0xFFB9DDD6;
    private const uint ColorProcHeader = 0xFF888888;
    private const uint ColorProc = 0xFFCCCCCC;

    private const uint ColorBarLabel = 0xFFDDDDDD;
    private const uint ColorBarValue = 0xFFEEEEEE;
    private const uint ColorBarPeak = 0xFF888888;

    private const uint ColorTrack = 0x33FFFFFF;
    private const uint ColorGraphBox = 0x33FFFFFF;
    private const uint ColorGraphGutter = 0x33000000;
    private const uint ColorGridEdge = 0x33FFFFFF;
    private const uint ColorGridMid = 0x55FFFFFF;
    private const uint ColorGraphTitle = 0xBBFFFFFF;
    private const uint ColorGraphScale = 0xCCFFFFFF;
    private const uint ColorFtLine = 0xFF69B9AC;
    private const uint ColorFtRealLine = 0xFF7FB2E5;

    /// <summary>
    /// Samples kept per frametime curve at factor 1; with a shown factor of 2, the presented stream
    /// keeps 360.
    /// </summary>
    private const int FtDisplayCount = 180;

    /// <summary>
    /// An immutable snapshot built by ApplyPosition on the caller thread and read only on the
    /// overlay thread. Render compares it by reference against the last frame, so every
    /// ApplyPosition forces a full repaint.
    /// </summary>
    private sealed class Frame
    {
        public string? Fps { get; init; }
        public string? Info { get; init; }
        public string? Analysis { get; init; }
        public string? Cpu { get; init; }
        public string? Gpu { get; init; }
        public string? GameVram { get; init; }
        public string? GameMemIo { get; init; }
        public string? GameThreads { get; init; }
        public string? ProcHeader { get; init; }
        public double FontSize { get; init; }
        public double Opacity { get; init; }
        public OverlayCorner Corner { get; init; }
        public bool HasAnchor { get; init; }
        public int AnchorLeft { get; init; }
        public int AnchorTop { get; init; }
        public int AnchorRight { get; init; }
        public int AnchorBottom { get; init; }
        public double[]? FpsGraph { get; init; }
        public CoreBar[] CoreBars { get; init; }
        public OverlayBar[] CoreDetails { get; init; }
        public OverlayBar[] Bars { get; init; }
        public OverlayProc[] Procs { get; init; }
    }

    /// <summary>
    /// One curve's values, plus the ceiling and the three scale labels derived from them.
    /// </summary>
    private sealed class Graph
    {
        private readonly double _minScale;
        private readonly double _scaleStep;
        private readonly double _headroom;
        private readonly string _format;
        private double[] _values = Array.Empty<double>();
        /// <summary>
        /// Starts at 1.0 so BuildPoints never divides by zero; SetValues always raises it to at
        /// least minScale.
        /// </summary>
        private double _max = 1.0;

        public Graph(string title, uint color, float thickness, double minScale, double scaleStep, double headroom, string format)
        {
            Title = title;
            Color = color;
            Thickness = thickness;
            _minScale = minScale;
            _scaleStep = scaleStep;
            _headroom = headroom;
            _format = format;
        }

        public string Title { get; }
        public uint Color { get; }
        public float Thickness { get; }
        /// <summary>
        /// Two points are the minimum because BuildPoints divides the width by n - 1.
        /// </summary>
        public bool IsVisible { get => _values.Length >= 2; }

        public string ScaleTop { get; private set; } = string.Empty;
        public string ScaleMid { get; private set; } = string.Empty;
        public string ScaleMin { get; private set; } = string.Empty;

        /// <summary>
        /// Null or fewer than two values hide the graph. The scale labels keep their old text then,
        /// but GraphSignature still records the visibility change.
        /// </summary>
        public void SetValues(IReadOnlyList<double>? values)
        {
            if (values == null || values.Count < 2)
            {
                _values = Array.Empty<double>();
                return;
            }

            // The buffer is reused while the count stays the same, so steady-state ticks do not
            // allocate a new array.
            if (_values.Length != values.Count)
                _values = new double[values.Count];

            for (var i = 0; i < values.Count; i++)
                _values[i] = values[i];

            // Scale from the p50 so a single spike never flattens the rest of the curve.
            var sorted = (double[])_values.Clone();
            Array.Sort(sorted);
            // For an even count this takes the upper middle. Example for a frametime graph with
            // {10, 12, 14, 100}: the median is 14, and 14 × 2.5 = 35, which beats the 20 floor.
            // Rounding up to a step of 10 gives a ceiling of 40, with labels "40ms", "20ms" and
            // "0ms". The 100 spike is then clamped to the top.
            var median = sorted[sorted.Length / 2];
            var raw = Math.Max(median * _headroom, _minScale);
            _max = Math.Ceiling(raw / _scaleStep) * _scaleStep;

            ScaleTop = string.Format(CultureInfo.InvariantCulture, _format, _max);
            ScaleMid = string.Format(CultureInfo.InvariantCulture, _format, _max / 2.0);
            ScaleMin = string.Format(CultureInfo.InvariantCulture, _format, 0.0);
        }

        /// <summary>
        /// Spreads the points evenly so the first sits at x and the last at x + width. Y is
        /// inverted with a 1-unit inset: value 0 lands at y + height - 1 and the ceiling at y + 1.
        /// Callers reach this only for visible graphs, so n - 1 is at least 1.
        /// </summary>
        public Vector2[] BuildPoints(float x, float y, float width, float height)
        {
            var n = _values.Length;
            var pts = new Vector2[n];
            var dx = width / (n - 1);
            for (var i = 0; i < n; i++)
            {
                // Spikes above the ceiling are pinned to the top edge, and negative values to the
                // bottom.
                var v = Math.Clamp(_values[i], 0.0, _max);
                var lineY = y + height - (float)(v / _max * (height - 2f)) - 1f;
                pts[i] = new Vector2(x + i * dx, lineY);
            }
            return pts;
        }
    }

    /// <summary>
    /// The overlay thread's dispatcher. The surface, drawing helper, timer, graphs and streams are
    /// used only through work posted here.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private IOverlaySurface? _surface;
    private OverlayDraw? _draw;
    private DispatcherTimer? _ftTimer;
    /// <summary>
    /// Stopwatch timestamp of the previous tick, so streams advance by the real elapsed time rather
    /// than by the nominal timer interval.
    /// </summary>
    private long _ftLastTick;
    /// <summary>
    /// Last applied priority, clamped to -7..0. It is replayed onto a surface when one is created.
    /// </summary>
    private int _gpuPriority;
    private Frame? _current;
    /// <summary>
    /// Volatile because Show and Hide write it on the caller thread while Render reads it on the
    /// overlay thread.
    /// </summary>
    private volatile bool _wantVisible;

    // Per-frame cache state: lets a graph tick reuse the last composited frame and redraw
    // only the graph boxes.
    private Frame? _lastFrame;
    private int _lastPxW;
    private int _lastPxH;
    private string? _lastGraphSignature;

    /// <summary>
    /// The FPS curve has a floor of 60, steps of 30 and 1.5× median headroom. The frametime curves
    /// have a floor of 20 ms, steps of 10 ms and 2.5× headroom.
    /// </summary>
    private readonly Graph _fpsGraph = new("FPS", ColorFps, 1.2f, 60.0, 30.0, 1.5, "{0:F0}");
    private readonly Graph _ftGraph = new("Frametime (presented)", ColorFtLine, 1.0f, 20.0, 10.0, 2.5, "{0:F0}ms");
    private readonly Graph _ftRealGraph = new("Frametime (rendered)", ColorFtRealLine, 1.0f, 20.0, 10.0, 2.5, "{0:F0}ms");

    /// <summary>
    /// Delays timestamped samples by DelayMs and releases them as a playback cursor moves with
    /// wall-clock time, so the curve scrolls steadily instead of jumping once per batch. Pending
    /// holds unreleased samples; Display holds the newest MaxPoints released values.
    /// </summary>
    private sealed class GraphStream
    {
        public List<(double TsMs, double Value)> Pending { get; } = new(512);
        public List<double> Display { get; } = new(FtDisplayCount + 16);
        public double DelayMs { get; set; } = 800;
        public int MaxPoints { get; set; } = FtDisplayCount;
        private double _cursorMs = -1.0;

        /// <summary>
        /// Returns true only when at least one sample moved into Display. Example: the first call
        /// with newest timestamp 5000 and a delay of 800 puts the cursor at 4200. A tick 33 ms
        /// later moves it to 4233.
        /// </summary>
        public bool Advance(double elapsedMs)
        {
            if (Pending.Count == 0)
                return false;

            var latest = Pending[^1].TsMs;
            // A negative cursor means a fresh start after a reset, so the cursor is placed DelayMs
            // behind the newest sample.
            if (_cursorMs < 0)
                _cursorMs = latest - DelayMs;
            else
            {
                _cursorMs += elapsedMs;
                // Rebase when the cursor falls too far behind the newest sample.
                if (latest - _cursorMs > DelayMs + 500)
                    _cursorMs = latest - DelayMs;
            }

            var consumed = 0;
            // Assumes Pending is in ascending timestamp order; counting stops at the first sample
            // past the cursor.
            while (consumed < Pending.Count && Pending[consumed].TsMs <= _cursorMs)
                consumed++;
            if (consumed == 0)
                return false;

            for (var i = 0; i < consumed; i++)
                Display.Add(Pending[i].Value);
            Pending.RemoveRange(0, consumed);
            // Drops the oldest values so Display never holds more than MaxPoints.
            if (Display.Count > MaxPoints)
                Display.RemoveRange(0, Display.Count - MaxPoints);
            return true;
        }

        /// <summary>
        /// Setting the cursor back to -1 makes the next Advance re-anchor on whatever arrives next.
        /// </summary>
        public void Reset()
        {
            Pending.Clear();
            Display.Clear();
            _cursorMs = -1.0;
        }
    }

    private readonly GraphStream _ftShown = new();
    private readonly GraphStream _ftReal = new();

    /// <summary>
    /// Tick rate of the frametime timer, kept to 10, 30 or 60 by SetFrametimeRefresh.
    /// </summary>
    private int _ftHz = 30;
    /// <summary>
    /// Positions of the frametime boxes drawn by the last full Paint. Partial redraws and DirtyRect
    /// reuse them, and every full paint clears them first. The FPS graph is never added, because
    /// its data changes only through ApplyPosition.
    /// </summary>
    private readonly List<(Graph Graph, float X, float Y)> _ftBoxes = [];

    /// <summary>
    /// Written by the setters on the caller thread and read only when ApplyPosition copies them
    /// into a Frame.
    /// </summary>
    private string? _fpsText;
    private string? _infoText;
    private string? _analysisText;
    private string? _cpuText;
    private string? _gpuText;
    private string? _gameVramText;
    private string? _gameMemIoText;
    private string? _gameThreadsText;
    private string? _procHeader;
    private double _opacityPercent = 100.0;
    private double _fontSize = 16.0;
    private double[]? _fpsGraphValues;
    /// <summary>
    /// Set when surface creation or BeginDraw throws; after that, Render returns immediately every
    /// time.
    /// </summary>
    private bool _failed;
    private bool _disposed;
    private int _anchorLeft, _anchorTop, _anchorRight, _anchorBottom;
    private bool _hasAnchor;

    /// <summary>
    /// Action code asking SystemParametersInfo for the desktop work area, the screen minus the
    /// taskbar, returned in a RECT.
    /// </summary>
    private const uint SPI_GETWORKAREA = 48;

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint action, uint param, out RECT rect, uint winIni);

    [DllImport("user32.dll", EntryPoint = "GetDpiForWindow")]
    private static extern uint GetDpiForWindow(nint hwnd);

    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Starts a background STA thread that runs a dispatcher loop, and blocks until that dispatcher
    /// is captured, so Post works as soon as the constructor returns.
    /// </summary>
    public OverlayView()
    {
        Dispatcher dispatcher;
        using var ready = new ManualResetEventSlim(false);
        // Only a placeholder; the new thread assigns it before ready.Set, and ready.Wait orders
        // that write before the read below.
        dispatcher = null!;
        var thread = new Thread(() =>
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            ready.Set();
            Dispatcher.Run();
        })
        {
            IsBackground = true,
            Name = "AlmeVan overlay",
            Priority = ThreadPriority.BelowNormal
        };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        _dispatcher = dispatcher;
    }

    public OverlayCorner Corner { get; set; }

    public bool IsVisible => _wantVisible;

    /// <summary>
    /// Only raises the flag; nothing appears until the next ApplyPosition posts a render.
    /// </summary>
    public void Show() => _wantVisible = true;

    public void Hide()
    {
        _wantVisible = false;
        // Hiding the surface is posted so the surface is touched only on its own thread. Later
        // renders see the cleared flag and draw nothing.
        Post(() => _surface?.Hide());
    }

    public void SetGameAnchor(int left, int top, int right, int bottom)
    {
        _anchorLeft = left;
        _anchorTop = top;
        _anchorRight = right;
        _anchorBottom = bottom;
        // A zero-size or inverted rectangle counts as no anchor, so ComputeCorner falls back to
        // the work area.
        _hasAnchor = right > left && bottom > top;
    }

    public void ClearGameAnchor() => _hasAnchor = false;

    public void SetCpuText(string text) => _cpuText = text;

    public void SetGpuText(string text) => _gpuText = text;

    /// <summary>
    /// Zero or negative sizes fall back to 16.
    /// </summary>
    public void SetFontSize(double size) => _fontSize = size <= 0 ? 16.0 : size;

    /// <summary>
    /// Stored as given; ApplyPosition clamps it to 20–100 and maps that to 0.2–1.0.
    /// </summary>
    public void SetContentOpacity(double percent) => _opacityPercent = percent;

    public void SetFpsText(string text) => _fpsText = text;

    public void SetInfoText(string text) => _infoText = text;

    public void SetAnalysisText(string text) => _analysisText = text;

    public void SetGameVramText(string text) => _gameVramText = text;

    public void SetGameMemIoText(string text) => _gameMemIoText = text;

    public void SetGameThreadsText(string text) => _gameThreadsText = text;

    public void SetProcHeader(string text) => _procHeader = text;

    /// <summary>
    /// Copied to an array so later edits to the caller's list do not reach the snapshot; fewer than
    /// two values clears the graph.
    /// </summary>
    public void SetFpsGraph(IReadOnlyList<double>? values) =>
        _fpsGraphValues = values is null || values.Count < 2 ? null : values.ToArray();

    // ---- Thread safety ----------------------------------------------------------------------

    /// <summary>Marshals a call onto the overlay's own STA thread.</summary>
    private void Post(Action action)
    {
        // Once BeginInvokeShutdown has run, posted work is dropped silently.
        if (!_dispatcher.HasShutdownStarted)
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
    }

    /// <summary>
    /// Each sample is a (timestamp ms, frametime ms) pair; all buffering and timer work happens on
    /// the overlay thread.
    /// </summary>
    public void FeedFrametimes(IReadOnlyList<(double TsMs, double Ms)>? shown, IReadOnlyList<(double TsMs, double Ms)>? real, bool realActive, int shownFactor, double delayMs)
    {
        Post(() => FeedCore(shown, real, realActive, shownFactor, delayMs));
    }

    private void FeedCore(IReadOnlyList<(double TsMs, double Ms)>? shown, IReadOnlyList<(double TsMs, double Ms)>? real, bool realActive, int shownFactor, double delayMs)
    {
        if (_disposed)
            return;

        _ftShown.DelayMs = delayMs;
        _ftReal.DelayMs = delayMs;
        // Keep the same wall-clock window regardless of interval factor
        _ftShown.MaxPoints = FtDisplayCount * Math.Max(1, shownFactor);
        _ftReal.MaxPoints = FtDisplayCount;

        if (shown is { Count: > 0 })
            _ftShown.Pending.AddRange(shown);
        // While the rendered feed is inactive, its stream and graph are cleared on every call. The
        // box disappears on the next full paint because the signature changes.
        if (!realActive)
        {
            _ftReal.Reset();
            _ftRealGraph.SetValues(null);
        }
        else if (real is { Count: > 0 })
        {
            _ftReal.Pending.AddRange(real);
        }

        // The timer is created lazily on the first feed, at Render priority, with the current
        // rate.
        if (_ftTimer is null)
        {
            _ftTimer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromMilliseconds(1000.0 / _ftHz)
            };
            _ftTimer.Tick += OnFrametimeTick;
        }

        // Starts only when samples are waiting. The timestamp is reset first so the first tick
        // does not count idle time. The timer is stopped only by StopCore and Dispose.
        if (!_ftTimer.IsEnabled && (_ftShown.Pending.Count > 0 || _ftReal.Pending.Count > 0))
        {
            _ftLastTick = System.Diagnostics.Stopwatch.GetTimestamp();
            _ftTimer.Start();
        }
    }

    /// <summary>Sets the frametime graph refresh to 10, 30 or 60 Hz; any other value falls
    /// back to 30 Hz. This changes the cadence, never what is measured.</summary>
    public void SetFrametimeRefresh(int hz)
    {
        // Normalised on the caller thread; the compare and the timer update run on the overlay
        // thread.
        hz = hz is 10 or 30 or 60 ? hz : 30;
        Post(() =>
        {
            if (hz == _ftHz)
                return;
            _ftHz = hz;
            if (_ftTimer is not null)
                _ftTimer.Interval = TimeSpan.FromMilliseconds(1000.0 / hz);
        });
    }

    public void SetGpuPriority(int priority)
    {
        Post(() =>
        {
            // Without a surface yet, the value is only stored and applied when Render creates one.
            priority = Math.Clamp(priority, -7, 0);
            if (priority == _gpuPriority)
                return;

            _gpuPriority = priority;
            _surface?.SetGpuPriority(priority);
        });
    }

    /// <summary>
    /// Stops the timer, empties both streams and hides both frametime graphs; the next
    /// FeedFrametimes restarts the timer.
    /// </summary>
    public void StopFrametimeStream() => Post(StopCore);

    private void StopCore()
    {
        _ftTimer?.Stop();
        _ftShown.Reset();
        _ftReal.Reset();
        _ftGraph.SetValues(null);
        _ftRealGraph.SetValues(null);
    }

    /// <summary>Snapshots the view-state and renders it on the overlay thread.</summary>
    public void ApplyPosition()
    {
        // Example: 150 becomes 1.0 and 5 becomes 0.2.
        var opacity = Math.Clamp(_opacityPercent, 20.0, 100.0) / 100.0;
        var frame = new Frame
        {
            Fps = _fpsText,
            Info = _infoText,
            Analysis = _analysisText,
            Cpu = _cpuText,
            Gpu = _gpuText,
            GameVram = _gameVramText,
            GameMemIo = _gameMemIoText,
            GameThreads = _gameThreadsText,
            ProcHeader = _procHeader,
            FontSize = _fontSize,
            Opacity = opacity,
            Corner = Corner,
            HasAnchor = _hasAnchor,
            AnchorLeft = _anchorLeft,
            AnchorTop = _anchorTop,
            AnchorRight = _anchorRight,
            AnchorBottom = _anchorBottom,
            FpsGraph = _fpsGraphValues,
            CoreBars = CoreBars.ToArray(),
            CoreDetails = CoreDetails.ToArray(),
            Bars = Bars.ToArray(),
            Procs = Procs.ToArray()
        };

        // Each call makes a new Frame, so the reference check in Render forces a full repaint.
        Post(() =>
        {
            _current = frame;
            _fpsGraph.SetValues(frame.FpsGraph);
            Render();
        });
    }

    // ---- Render thread ----------------------------------------------------------------------

    private void OnFrametimeTick(object? sender, EventArgs e)
    {
        // A late tick moves the cursor by the real time elapsed, so playback speed does not depend
        // on timer jitter.
        var now = System.Diagnostics.Stopwatch.GetTimestamp();
        var elapsedMs = System.Diagnostics.Stopwatch.GetElapsedTime(_ftLastTick, now).TotalMilliseconds;
        _ftLastTick = now;

        var changed = false;
        if (_ftShown.Advance(elapsedMs))
        {
            _ftGraph.SetValues(_ftShown.Display);
            changed = true;
        }
        if (_ftReal.Advance(elapsedMs))
        {
            _ftRealGraph.SetValues(_ftReal.Display);
            changed = true;
        }
        // Ticks that release no sample cause no redraw.
        if (changed)
            Render(graphsOnly: true);
    }

    /// <param name="graphsOnly">True for the frametime feed: only the graph boxes changed,
    /// so the body behind them is reused and they alone get redrawn.</param>
    private void Render(bool graphsOnly = false)
    {
        var f = _current;
        // Nothing is drawn before the first ApplyPosition or while hidden. Timer ticks still
        // advance the streams meanwhile.
        if (_disposed || _failed || !_wantVisible || f is null)
            return;

        // On any exception from creation, priority setup or OverlayDraw construction, the partial
        // surface is disposed and _failed is set; there is no retry.
        if (_surface is null)
        {
            try
            {
                _surface = CreateSurface();
                _surface.SetGpuPriority(_gpuPriority);
                _draw = new OverlayDraw(_surface.Factory);
            }
            catch (Exception)
            {
                _surface?.Dispose();
                _surface = null;
                _draw = null;
                _failed = true;
                return;
            }
        }

        _draw!.Opacity = f.Opacity;

        var dpi = (float)GetDpiForWindow(_surface.Handle);
        if (dpi <= 0f)
            dpi = 96f;
        // Example: 144 DPI gives a scale of 1.5.
        var scale = dpi / 96f;

        var (logicalW, logicalH) = Measure(f);
        if (logicalW <= 0 || logicalH <= 0)
            return;

        // Snap the panel to whole device pixels.
        var pxW = (int)Math.Ceiling(logicalW * scale);
        var pxH = (int)Math.Ceiling(logicalH * scale);

        var signature = GraphSignature();

        // Body reuse needs every static line to mean what it meant last frame; only then can
        // the frametime boxes be repainted on their own with everything around them intact.
        var partial = graphsOnly && _surface.KeepsContent && ReferenceEquals(f, _lastFrame)
                      && pxW == _lastPxW && pxH == _lastPxH && signature == _lastGraphSignature
                      && _ftBoxes.Count > 0;

        ID2D1RenderTarget dc;
        try
        {
            // The last argument is true only for a full repaint.
            dc = _surface.BeginDraw(pxW, pxH, dpi, !partial);
        }
        catch (Exception)
        {
            _failed = true;
            return;
        }

        // A null target skips this frame without marking failure; the cached sizes and signature
        // stay as they were.
        if (dc is null)
            return;

        try
        {
            _draw!.Target = dc;
            _draw.BeginFrame();

            if (partial)
            {
                PaintGraphsOnly(dc, logicalW, logicalH, scale);
            }
            else
            {
                _ftBoxes.Clear();
                Paint(f, logicalW, logicalH);
            }
        }
        finally
        {
            // EndDraw runs even if painting throws, so every BeginDraw is paired. A dirty
            // rectangle is passed only for partial passes.
            var (left, top) = ComputeCorner(f, pxW, pxH);
            _surface.EndDraw(left, top, pxW, pxH, partial ? DirtyRect(pxW, pxH, scale) : null);
            _lastFrame = f;
            _lastPxW = pxW;
            _lastPxH = pxH;
            _lastGraphSignature = signature;
        }

        // The surface is shown after its first successful draw, so it never appears empty.
        if (!_surface.IsVisible)
            _surface.Show();
    }

    /// <summary>Logical-pixel height of a text block plus its margins — 0 when the block is
    /// absent.</summary>
    private float TextBlockHeight(string? text, double size, bool bold, float marginTop, float marginBottom)
    {
        if (string.IsNullOrEmpty(text))
            return 0f;
        return marginTop + _draw!.LineHeight(size, bold) + marginBottom;
    }

    /// <summary>
    /// A row is as tall as the taller of a text line and its track, plus 2.
    /// </summary>
    private float CoreRowHeight() => Math.Max(_draw!.LineHeight(SizeInfo), CoreTrackHeight) + 2f;

    private float DpcRowHeight() => Math.Max(_draw!.LineHeight(SizeInfo), DpcTrackHeight) + 2f;

    /// <summary>Logical size, measured with the same metrics the renderer paints with, so the
    /// panel is exactly as wide as its widest line requires.</summary>
    private (float width, float height) Measure(Frame f)
    {
        // Mirrors Paint block for block with the same margins. A change to either method must be
        // matched in the other, or the panel clips or leaves gaps.
        float w = 0, h = 0;

        void Line(string? text, double size, bool bold, float marginTop, float marginBottom)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var (m, lh) = _draw!.Measure(text, size, bold);
            w = Math.Max(w, m);
            h += marginTop + lh + marginBottom;
        }

        Line(f.Fps, f.FontSize, true, 0, 2);
        Line(f.Info, SizeInfo, false, 0, 3);
        Line(f.Analysis, SizeInfo, false, 0, 3);

        foreach (var graph in Graphs())
        {
            if (!graph.IsVisible)
                continue;
            // Any visible graph forces the panel to at least 300 wide.
            w = Math.Max(w, GraphBoxWidth);
            h += GraphBoxHeight + 3f;
        }

        Line(f.Cpu, f.FontSize, true, 0, 0);
        if (f.CoreBars.Length > 0)
        {
            // Example: 16 cores need 16 × 7 - 2 = 110 units.
            w = Math.Max(w, f.CoreBars.Length * (CoreBarWidth + CoreBarGap) - CoreBarGap);
            h += CoreBarHeight + 3f;
        }
        if (f.CoreDetails.Length > 0)
        {
            h += 2f;
            var row = CoreRowHeight();
            foreach (var detail in f.CoreDetails)
            {
                w = Math.Max(w, CoreLabelWidth + CoreTrackWidth + BarValueGap + _draw!.Width(detail.ValueText, SizeInfo));
                h += row;
            }
        }

        Line(f.Gpu, f.FontSize, true, 3, 0);
        Line(f.GameVram, SizeGame, false, 1, 0);
        Line(f.GameMemIo, SizeGame, false, 1, 0);
        Line(f.GameThreads, SizeThreads, false, 1, 0);

        if (f.Bars.Length > 0)
        {
            h += 4f;
            var row = DpcRowHeight();
            foreach (var bar in f.Bars)
            {
                // Measures value plus peak through BarValue, the same combined text that Paint
                // draws.
                w = Math.Max(w, DpcLabelWidth + DpcTrackWidth + BarValueGap + _draw!.Width(BarValue(bar), SizeInfo));
                h += row;
            }
        }

        Line(f.ProcHeader, SizeProcHeader, true, 5, 1);
        foreach (var proc in f.Procs)
        {
            if (string.IsNullOrEmpty(proc.Text))
                continue;
            var (m, lh) = _draw!.Measure(proc.Text, SizeProc, false);
            w = Math.Max(w, m);
            h += 1f + lh;
        }

        // An empty frame measures (0, 0), and Render then skips drawing.
        if (h <= 0)
            return (0.0f, 0.0f);

        // Padding is added on both sides of the width. For the height, Paint starts at PanelPadY =
        // 6, so the 12 added here leaves 6 below the last line.
        return (w + PanelPadX * 2, h + ScreenMargin);
    }

    private void Paint(Frame f, float panelWidth, float panelHeight)
    {
        // The translucent background is drawn first so every block below sits on it.
        _draw!.RoundedRect(0, 0, panelWidth, panelHeight, PanelRadius, ColorPanel);

        var contentWidth = panelWidth - PanelPadX * 2;
        var x = PanelPadX;
        var y = PanelPadY;

        void Line(string? text, double size, bool bold, uint color, float marginTop, float marginBottom)
        {
            if (string.IsNullOrEmpty(text))
                return;
            y += marginTop;
            _draw!.Text(text, size, bold, color, x, y, contentWidth);
            // Advances by the measured height, the same value Measure summed.
            y += _draw!.Measure(text, size, bold).Item2 + marginBottom;
        }

        Line(f.Fps, f.FontSize, true, ColorFps, 0, 2);
        Line(f.Info, SizeInfo, false, ColorInfo, 0, 3);
        Line(f.Analysis, SizeInfo, false, ColorInfo, 0, 3);

        foreach (var graph in Graphs())
        {
            if (!graph.IsVisible)
                continue;
            PaintGraph(graph, x, y);
            // Records where each frametime box went so later ticks can repaint just that band.
            if (graph != _fpsGraph)
                _ftBoxes.Add((graph, x, y));
            y += GraphBoxHeight + 3f;
        }

        Line(f.Cpu, f.FontSize, true, ColorCpuGpu, 0, 0);

        if (f.CoreBars.Length > 0)
        {
            y += 3f;
            var barX = x;
            foreach (var core in f.CoreBars)
            {
                _draw!.Rect(barX, y, CoreBarWidth, CoreBarHeight, ColorTrack);
                // BarHeight is clamped to 0–18 and filled upward from the bottom of the track.
                var fill = (float)Math.Clamp(core.BarHeight, 0, CoreBarHeight);
                if (fill > 0)
                    _draw!.Rect(barX, y + CoreBarHeight - fill, CoreBarWidth, fill, Argb(core.BarBrush));
                barX += CoreBarWidth + CoreBarGap;
            }
            y += CoreBarHeight;
        }

        if (f.CoreDetails.Length > 0)
        {
            y += 2f;
            var row = CoreRowHeight();
            var lineHeight = _draw!.LineHeight(SizeInfo);
            foreach (var detail in f.CoreDetails)
            {
                // Label and track are each centred vertically within the row.
                var labelY = y + (row - lineHeight) / 2f;
                _draw!.Text(detail.Label, SizeInfo, false, ColorBarLabel, x, labelY, CoreLabelWidth);
                var trackY = y + (row - CoreTrackHeight) / 2f;
                _draw!.RoundedRect(x + CoreLabelWidth, trackY, CoreTrackWidth, CoreTrackHeight, 2, ColorTrack);
                var pixels = (float)Math.Clamp(detail.BarPixels, 0, CoreTrackWidth);
                if (pixels > 0)
                    _draw!.RoundedRect(x + CoreLabelWidth, trackY, pixels, CoreTrackHeight, 2, Argb(detail.BarBrush));
                _draw!.Text(detail.ValueText, SizeInfo, false, ColorBarValue, x + CoreLabelWidth + CoreTrackWidth + BarValueGap, labelY, contentWidth);
                y += row;
            }
        }

        Line(f.Gpu, f.FontSize, true, ColorCpuGpu, 3, 0);
        Line(f.GameVram, SizeGame, false, ColorGame, 1, 0);
        Line(f.GameMemIo, SizeGame, false, ColorGame, 1, 0);
        Line(f.GameThreads, SizeThreads, false, ColorGame, 1, 0);

        if (f.Bars.Length > 0)
        {
            y += 4f;
            var row = DpcRowHeight();
            var lineHeight = _draw!.LineHeight(SizeInfo);
            foreach (var bar in f.Bars)
            {
                var labelY = y + (row - lineHeight) / 2f;
                _draw!.Text(bar.Label, SizeInfo, true, ColorBarLabel, x, labelY, DpcLabelWidth);
                var trackY = y + (row - DpcTrackHeight) / 2f;
                _draw!.RoundedRect(x + DpcLabelWidth, trackY, DpcTrackWidth, DpcTrackHeight, 2, ColorTrack);
                var pixels = (float)Math.Clamp(bar.BarPixels, 0, DpcTrackWidth);
                if (pixels > 0)
                    _draw!.RoundedRect(x + DpcLabelWidth, trackY, pixels, DpcTrackHeight, 2, Argb(bar.BarBrush));

                var valueX = x + DpcLabelWidth + DpcTrackWidth + BarValueGap;
                _draw!.Text(bar.ValueText, SizeInfo, false, ColorBarValue, valueX, labelY, contentWidth);
                if (!string.IsNullOrEmpty(bar.PeakText))
                {
                    // The peak text starts one space-width past the value, matching the "value
                    // peak" string Measure used.
                    var valueWidth = _draw!.Width(bar.ValueText + " ", SizeInfo);
                    _draw!.Text(bar.PeakText, SizeInfo, false, ColorBarPeak, valueX + valueWidth, labelY, contentWidth);
                }
                y += row;
            }
        }

        Line(f.ProcHeader, SizeProcHeader, true, ColorProcHeader, 5, 1);
        foreach (var proc in f.Procs)
        {
            if (string.IsNullOrEmpty(proc.Text))
                continue;
            y += 1f;
            _draw!.Text(proc.Text, SizeProc, false, ColorProc, x, y, contentWidth);
            y += _draw!.Measure(proc.Text, SizeProc, false).Item2;
        }
    }

    /// <summary>Repaints only the cached frametime boxes over a still-valid composite. The
    /// panel rect is filled first, exactly as a full <see cref="Paint"/> would, so pixels the
    /// rounded corners leave transparent stay transparent.</summary>
    private void PaintGraphsOnly(ID2D1RenderTarget dc, float panelWidth, float panelHeight, float scale)
    {
        // For each box it clips to the band, clears it to transparent, refills the panel
        // background and repaints the graph.
        foreach (var (graph, bx, by) in _ftBoxes)
        {
            // Snap the band outward to backing-buffer pixels; the clip keeps any anti-aliased
            // line inside the band.
            var clip = new RawRectF(
                MathF.Floor(bx * scale) / scale,
                MathF.Floor(by * scale) / scale,
                MathF.Ceiling((bx + GraphBoxWidth) * scale) / scale,
                MathF.Ceiling((by + GraphBoxHeight) * scale) / scale);

            dc.PushAxisAlignedClip(clip, AntialiasMode.Aliased);
            // Clearing first means the translucent background is blended once per tick, instead of
            // piling up and darkening with each repaint.
            dc.Clear(new Vortice.Mathematics.Color4(0f, 0f, 0f, 0f));
            _draw!.RoundedRect(0, 0, panelWidth, panelHeight, PanelRadius, ColorPanel);
            PaintGraph(graph, bx, by);
            dc.PopAxisAlignedClip();
        }
    }

    /// <summary>
    /// Fixed order: FPS, presented, rendered. It sets the top-to-bottom order in Measure and Paint
    /// and the signature order.
    /// </summary>
    private IEnumerable<Graph> Graphs()
    {
        yield return _fpsGraph;
        yield return _ftGraph;
        yield return _ftRealGraph;
    }

    /// <summary>
    /// The OverlaySurfaceMpo type is tried first; any exception from its constructor falls back to
    /// OverlaySurface.
    /// </summary>
    private static IOverlaySurface CreateSurface()
    {
        try
        {
            return new OverlaySurfaceMpo();
        }
        catch (Exception)
        {
            return new OverlaySurface();
        }
    }

    /// <summary>The frametime boxes' union in backing-buffer pixels, clamped to the
    /// buffer.</summary>
    private RawRect DirtyRect(int pxW, int pxH, float scale)
    {
        // Starts from extremes so the loop yields the union. It is called only on partial passes,
        // where the box list is not empty. Example at scale 1 with boxes at (10, 62) and (10,
        // 121): result 10, 62, 310, 177.
        float x0 = float.MaxValue, y0 = float.MaxValue, x1 = 0, y1 = 0;
        foreach (var (_, bx, by) in _ftBoxes)
        {
            x0 = Math.Min(x0, bx);
            y0 = Math.Min(y0, by);
            x1 = Math.Max(x1, bx + GraphBoxWidth);
            y1 = Math.Max(y1, by + GraphBoxHeight);
        }
        return new RawRect(
            Math.Max(0, (int)MathF.Floor(x0 * scale)), Math.Max(0, (int)MathF.Floor(y0 * scale)),
            Math.Min(pxW, (int)MathF.Ceiling(x1 * scale)), Math.Min(pxH, (int)MathF.Ceiling(y1 * scale)));
    }

    /// <summary>What sits around the graph boxes. A partial redraw is only allowed when this
    /// matches the cached frame — scale ceilings and which boxes exist both move the baked
    /// labels.</summary>
    private string GraphSignature()
    {
        var sb = new StringBuilder();
        foreach (var graph in Graphs())
            sb.Append(graph.IsVisible ? '1' : '0').Append(graph.ScaleTop).Append('|');
        return sb.ToString();
    }

    private void PaintGraph(Graph g, float x, float y)
    {
        // 1) Plot background box.
        _draw!.RoundedRect(x, y, GraphBoxWidth, GraphBoxHeight, 2, ColorGraphBox);

        // 2) Right gutter column, slightly darker than the plot.
        _draw!.Rect(x + GraphPlotWidth, y, GraphGutterWidth, GraphBoxHeight, ColorGraphGutter);

        // 3) Dashed scale lines: two subtle top/bottom, one middle.
        _draw!.DashedLine(x, x + GraphPlotWidth, y + 1.5f, ColorGridEdge);
        _draw!.DashedLine(x, x + GraphPlotWidth, y + GraphBoxHeight / 2f, ColorGridMid);
        _draw!.DashedLine(x, x + GraphPlotWidth, y + GraphBoxHeight - 1.5f, ColorGridEdge);

        // 4) Title inside the plot at top-left.
        _draw!.Text(g.Title, SizeGraphLabel, true, ColorGraphTitle, x + 3f, y + 1f, GraphPlotWidth);

        // 5) Scale values inside the plot at each dashed height, right-aligned with padding.
        var scaleLineHeight = _draw!.LineHeight(SizeGraphLabel);
        var scaleRight = x + GraphPlotWidth;
        var scaleRightPad = 36f;
        _draw!.TextRight(g.ScaleTop, SizeGraphLabel, false, ColorGraphScale, scaleRight, y + 1f, scaleRightPad);
        _draw!.TextRight(g.ScaleMid, SizeGraphLabel, false, ColorGraphScale, scaleRight, y + (GraphBoxHeight - scaleLineHeight) / 2f, scaleRightPad);
        _draw!.TextRight(g.ScaleMin, SizeGraphLabel, false, ColorGraphScale, scaleRight, y + GraphBoxHeight - scaleLineHeight - 1f, scaleRightPad);

        // 6) Data curve.
        var pts = g.BuildPoints(x, y, GraphPlotWidth, GraphBoxHeight);
        _draw!.Polyline(pts, g.Color, g.Thickness);
    }

    /// <summary>Screen position of the panel: inside the game window when anchored, otherwise
    /// inside the work area.</summary>
    private (int left, int top) ComputeCorner(Frame f, int pxW, int pxH)
    {
        // Bounds come from the game anchor, else the work area, else the panel itself. The margin
        // is scaled by DPI, e.g. 12 at 144 DPI gives 18 px. Unknown corners fall back to top-left.
        int left, top, right, bottom;
        if (f.HasAnchor)
        {
            left = f.AnchorLeft;
            top = f.AnchorTop;
            right = f.AnchorRight;
            bottom = f.AnchorBottom;
        }
        else if (SystemParametersInfo(SPI_GETWORKAREA, 0, out var work, 0))
        {
            left = work.Left;
            top = work.Top;
            right = work.Right;
            bottom = work.Bottom;
        }
        else
        {
            left = 0;
            top = 0;
            right = pxW;
            bottom = pxH;
        }

        var dpi = (float)GetDpiForWindow(_surface!.Handle);
        var margin = (int)Math.Round(ScreenMargin * (dpi / 96f));

        return f.Corner switch
        {
            OverlayCorner.TopRight => (right - pxW - margin, top + margin),
            OverlayCorner.BottomLeft => (left + margin, bottom - pxH - margin),
            OverlayCorner.BottomRight => (right - pxW - margin, bottom - pxH - margin),
            _ => (left + margin, top + margin)
        };
    }

    private static string BarValue(OverlayBar b)
    {
        // Value and peak joined by one space, the same text Paint draws for a DPC row.
        return string.IsNullOrEmpty(b.PeakText) ? b.ValueText : b.ValueText + " " + b.PeakText;
    }

    /// <summary>
    /// Packs a WPF colour into the same ARGB layout as the constants; null or non-solid brushes
    /// fall back to ColorCpuGpu.
    /// </summary>
    private static uint Argb(Brush? brush)
    {
        if (brush is SolidColorBrush solid)
        {
            var c = solid.Color;
            return ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;
        }
        return ColorCpuGpu;
    }

    public void Dispose()
    {
        // A second call returns early. The flag also makes FeedCore and Render, when already
        // queued, return without work.
        if (_disposed)
            return;
        _disposed = true;

        Post(() =>
        {
            _ftTimer?.Stop();
            _draw?.Dispose();
            _surface?.Dispose();
            _draw = null;
            _surface = null;
        });

        // The cleanup above is queued at Normal priority, ahead of this Background-priority
        // shutdown, so it runs before the dispatcher loop ends.
        _dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
    }
}
