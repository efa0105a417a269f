/*
 * Drives a transparent overlay window from outside calls: each Set*Text method fills one line and
 * collapses it when empty, and the four collections feed the bar, core and process lists. FPS
 * history is drawn at once through DrawGraph. Frametime samples are only queued by FeedFrametimes.
 * A DispatcherTimer, created on first feed, then drains both GraphStreams at _ftHz and redraws
 * whichever one moved. ApplyPosition docks the window to AnchorRect or the work area and runs
 * again on every size change. The Win32 extended styles are applied once the window handle exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.Views;

/// <summary>
/// One column in the CpuCores strip, whose cell is 24 px tall; the change checks mean a bound
/// Rectangle updates only when the height or brush really differs.
/// </summary>
public sealed class CoreBar : System.ComponentModel.INotifyPropertyChanged
{
    private double _barHeight;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public double BarHeight
    {
        get => _barHeight;
        set { if (_barHeight == value) return; _barHeight = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BarHeight))); }
    }

    /// <summary>
    /// Starts Transparent, so a newly added bar draws nothing until a brush is assigned.
    /// </summary>
    private System.Windows.Media.Brush _barBrush = System.Windows.Media.Brushes.Transparent;

    public System.Windows.Media.Brush BarBrush
    {
        get => _barBrush;
        set { if (Equals(_barBrush, value)) return; _barBrush = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BarBrush))); }
    }
}

/// <summary>
/// One line of text in ProcList.
/// </summary>
public sealed class OverlayProc : System.ComponentModel.INotifyPropertyChanged
{
    private string? _text;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public string? Text
    {
        get => _text;
        set { if (_text == value) return; _text = value; PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Text))); }
    }
}

/// <summary>
/// Row item shared by the DpcBars and CoreRows templates, which bind the same five properties.
/// </summary>
public sealed class OverlayBar : System.ComponentModel.INotifyPropertyChanged
{
    private string? _label;
    private string? _valueText;
    private string? _peakText;
    private double _barPixels;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public string? Label { get => _label; set => Set(ref _label, value); }
    public string? ValueText { get => _valueText; set => Set(ref _valueText, value); }
    public string? PeakText { get => _peakText; set => Set(ref _peakText, value); }

    public double BarPixels { get => _barPixels; set => Set(ref _barPixels, value); }

    private System.Windows.Media.Brush _barBrush = System.Windows.Media.Brushes.Transparent;

    public System.Windows.Media.Brush BarBrush
    {
        get => _barBrush;
        set => Set(ref _barBrush, value);
    }

    /// <summary>
    /// CallerMemberName supplies the property name for the event. Equals skips the notification
    /// when the value is unchanged, so assigning the same text each poll costs nothing.
    /// </summary>
    private void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        if (Equals(field, value)) return;
        field = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}

/// <summary>
/// In-game FPS overlay drawn with WPF: a transparent, click-through, no-activate
/// tool window.
/// </summary>
public partial class OverlayWpfView : Window, IOverlayWindow, IDisposable
{
    /// <summary>
    /// The constructor attaches these to DpcBars, CpuCores, CoreRows and ProcList, so callers
    /// update the overlay by editing the collections.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<OverlayBar> Bars { get; } = new();
    public System.Collections.ObjectModel.ObservableCollection<CoreBar> CoreBars { get; } = new();
    public System.Collections.ObjectModel.ObservableCollection<OverlayBar> CoreDetails { get; } = new();
    public System.Collections.ObjectModel.ObservableCollection<OverlayProc> Procs { get; } = new();

    /// <summary>
    /// These match the Polyline Width and Height in the XAML; DrawGraph maps every point into this
    /// box.
    /// </summary>
    private const double GraphPlotWidth = 260;
    private const double GraphPlotHeight = 56;

    /// <summary>
    /// Win32 extended-style index and flags, OR-ed into the window in OnSourceInitialized.
    /// </summary>
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TRANSPARENT = 0x00000020;
    private const int WS_EX_LAYERED = 0x00080000;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int WS_EX_NOACTIVATE = 0x08000000;

    /// <summary>
    /// Gap, in device-independent units, between the overlay and the edges of the area it docks to.
    /// </summary>
    private const double ScreenMargin = 12;

    /// <summary>
    /// Frametime graphs advance from <see cref="GraphStream.Pending"/> on their own
    /// steady frame clock, never per poll. Samples land in bursts, so the viewer
    /// trails the producer by <see cref="GraphStream.DelayMs"/>; that buffer lets
    /// every burst replay at its true spacing.
    /// </summary>
    private sealed class GraphStream
    {
        /// <summary>
        /// Advance releases samples from the front only while EmittedMs is at or below the cursor,
        /// so this list must arrive in ascending emit order. A later sample placed ahead of an
        /// earlier one holds both back.
        /// </summary>
        public System.Collections.Generic.List<(double EmittedMs, double Value)> Pending { get; } = new(512);
        public System.Collections.Generic.List<double> Display { get; } = new(196);
        public double DelayMs { get; set; } = 800;
        public int MaxPoints { get; set; } = FtDisplayCount;
        private double _cursorMs = -1; // < 0 = not primed yet for this stream

        /// <summary>
        /// Steps the playback cursor by <paramref name="elapsedMs"/> of real time and
        /// moves every sample the cursor has reached from <see cref="Pending"/> onto
        /// the display, in order. Priming pins the cursor one buffer behind the newest
        /// sample. If the cursor falls too far behind, it re-pins rather than sprinting.
        /// </summary>
        public bool Advance(double elapsedMs)
        {
            // With nothing pending the cursor does not move, so idle gaps freeze it. The re-pin
            // below catches it up once samples return.
            if (Pending.Count == 0) return false;

            var newestHost = Pending[^1].EmittedMs;
            // Example: newest sample at 5000 ms with an 800 ms delay puts the cursor at 4200, and
            // anything emitted by then shows on the first tick.
            if (_cursorMs < 0) _cursorMs = newestHost - DelayMs;
            else
            {
                _cursorMs += elapsedMs;
                // Example: newest 10000, delay 800, cursor 8500. The lag of 1500 exceeds 1300, so
                // the cursor jumps to 9200 and skips ahead instead of replaying the backlog.
                if (newestHost - _cursorMs > DelayMs + 500) _cursorMs = newestHost - DelayMs;
            }

            int due = 0;
            while (due < Pending.Count && Pending[due].EmittedMs <= _cursorMs) due++;
            if (due == 0) return false;

            for (int i = 0; i < due; i++) Display.Add(Pending[i].Value);
            Pending.RemoveRange(0, due);
            // Drops the oldest points so the line keeps a sliding window of MaxPoints samples.
            if (Display.Count > MaxPoints) Display.RemoveRange(0, Display.Count - MaxPoints);
            return true;
        }

        public void Reset()
        {
            Pending.Clear();
            Display.Clear();
            _cursorMs = -1;
        }
    }
    /// <summary>
    /// _ftShown feeds FtGraphLine and _ftReal feeds FtRealGraphLine; both are advanced by the same
    /// tick with the same elapsed time.
    /// </summary>
    private readonly GraphStream _ftShown = new();
    private readonly GraphStream _ftReal = new();
    private System.Windows.Threading.DispatcherTimer? _ftTimer;
    private long _ftLastTick;
    /// <summary>
    /// Tick rate in Hz; SetFrametimeRefresh accepts only 10, 30 or 60.
    /// </summary>
    private int _ftHz = 30;

    /// <summary>Frametime samples kept on screen per graph.</summary>
    private const int FtDisplayCount = 180;

    /// <summary>
    /// SizeToContent changes the window size whenever lines collapse or appear, so SizeChanged
    /// re-docks it. Right and bottom corners depend on ActualWidth and ActualHeight.
    /// </summary>
    public OverlayWpfView()
    {
        InitializeComponent();
        DpcBars.ItemsSource = Bars;
        CpuCores.ItemsSource = CoreBars;
        CoreRows.ItemsSource = CoreDetails;
        ProcList.ItemsSource = Procs;
        SourceInitialized += OnSourceInitialized;
        SizeChanged += (_, _) => ApplyPosition();
    }

    /// <summary>
    /// Where the overlay is docked. Inside a game it is repositioned onto its window;
    /// on the desktop it sits in this corner of the primary monitor.
    /// </summary>
    public OverlayCorner Corner { get; set; }

    /// <summary>
    /// When set (inside a game), the overlay docks to this window's corner instead
    /// of the monitor's.
    /// </summary>
    public System.Nullable<System.Windows.Rect> AnchorRect { get; set; }

    /// <summary>
    /// Converts a rectangle in device pixels into WPF units. Example: at 150 % scaling, the device
    /// point (300,150) becomes (200,100). Before the window has a presentation source this returns
    /// and leaves AnchorRect unchanged. It does not reposition anything by itself; the next
    /// ApplyPosition uses the new rectangle.
    /// </summary>
    public void SetGameAnchor(int left, int top, int right, int bottom)
    {
        var source = PresentationSource.FromVisual(this); // main thread only
        if (source?.CompositionTarget == null) return;
        var deviceToPx = source.CompositionTarget.TransformFromDevice;

        var tl = deviceToPx.Transform(new System.Windows.Point(left, top));
        var br = deviceToPx.Transform(new System.Windows.Point(right, bottom));
        AnchorRect = new System.Nullable<System.Windows.Rect>(new System.Windows.Rect(tl, br));
    }

    /// <summary>
    /// The next ApplyPosition falls back to the monitor work area.
    /// </summary>
    public void ClearGameAnchor() => AnchorRect = null;

    public void SetCpuText(string text)
    {
        // Null becomes empty text, and the line collapses so the auto-sized window shrinks; the
        // other Set*Text methods follow the same rule.
        CpuLine.Text = text ?? string.Empty;
        CpuLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetGpuText(string text)
    {
        GpuLine.Text = text ?? string.Empty;
        GpuLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetFontSize(double size)
    {
        FpsLine.FontSize = size;
        CpuLine.FontSize = size;
        GpuLine.FontSize = size;
    }

    /// <summary>
    /// Example: 10 gives 0.2, 150 gives 1.0. It applies to RootPanel, so the background fades along
    /// with the text.
    /// </summary>
    public void SetContentOpacity(double percent)
        => RootPanel.Opacity = Math.Clamp(percent, 20, 100) / 100.0;

    public void SetFpsText(string text)
    {
        FpsLine.Text = text ?? string.Empty;
        FpsLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetInfoText(string text)
    {
        InfoLine.Text = text ?? string.Empty;
        InfoLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetAnalysisText(string text)
    {
        AnalysisLine.Text = text ?? string.Empty;
        AnalysisLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetGameVramText(string text)
    {
        GameVramLine.Text = text ?? string.Empty;
        GameVramLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetGameMemIoText(string text)
    {
        GameMemIoLine.Text = text ?? string.Empty;
        GameMemIoLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void SetGameThreadsText(string text)
    {
        GameThreadsLine.Text = text ?? string.Empty;
        GameThreadsLine.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Drawn synchronously with no stream. Example: median 100 × 1.5 = 150, which stays at 150
    /// after rounding to steps of 30; a median of 30 gives 45, raised to the 60 floor.
    /// </summary>
    public void SetFpsGraph(System.Collections.Generic.IReadOnlyList<double>? values)
    {
        // Scale = median×1.5, so the curve sits around mid-height and stalls pop above it.
        DrawGraph(
            FpsGraphBox, FpsGraphLine, scaleLabel: FpsGraphScale,
            midLabel: FpsGraphScaleMid, minLabel: FpsGraphScaleMin,
            values: values, minScale: 60, scaleStep: 30, headroom: 1.5, scaleFormat: "{0:F0}");
    }

    /// <summary>
    /// Hands fresh frametime samples (emitted time, value) to the rate-locked graph
    /// streams; the UI thread does no graphing work inline. <paramref name="shownFactor"/>
    /// widens the history kept for the shown line. When <paramref name="realActive"/>
    /// is off, the real line hides and its buffer resumes from now.
    /// </summary>
    public void FeedFrametimes(System.Collections.Generic.IReadOnlyList<System.ValueTuple<double, double>>? shown,
        System.Collections.Generic.IReadOnlyList<System.ValueTuple<double, double>>? real,
        bool realActive, int shownFactor, double delayMs)
    {
        // Delay and capacity are overwritten on every feed, so the latest call wins. A shownFactor
        // below 1 counts as 1; a factor of 3 keeps 540 points.
        _ftShown.DelayMs = delayMs;
        _ftReal.DelayMs = delayMs;
        _ftShown.MaxPoints = FtDisplayCount * Math.Max(1, shownFactor);
        _ftReal.MaxPoints = FtDisplayCount;

        if (shown is { Count: > 0 })
            _ftShown.Pending.AddRange(shown);

        // Resetting also clears the cursor, so when the real line returns it primes again from its
        // newest sample.
        if (!realActive) { _ftReal.Reset(); if (FtRealGraphBox.Visibility != Visibility.Collapsed) FtRealGraphBox.Visibility = Visibility.Collapsed; }
        else if (real is { Count: > 0 })
            _ftReal.Pending.AddRange(real);

        // Created lazily on the first feed, with ticks queued at Render priority.
        if (_ftTimer == null)
        {
            _ftTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render)
                { Interval = TimeSpan.FromMilliseconds(1000.0 / _ftHz) };
            _ftTimer.Tick += OnFrametimeTick;
        }
        // The timer starts only when samples are waiting. _ftLastTick is reset so the first tick's
        // elapsed time excludes the idle period. Once running, only StopFrametimeStream or Dispose
        // stops it.
        if (!_ftTimer.IsEnabled && (_ftShown.Pending.Count > 0 || _ftReal.Pending.Count > 0))
        {
            _ftLastTick = System.Diagnostics.Stopwatch.GetTimestamp();
            _ftTimer.Start();
        }
    }

    public void SetGpuPriority(int priority)
    {
    }

    /// <summary>
    /// Example: 45 falls back to 30; 60 gives an interval of about 16.7 ms, applied even while the
    /// timer runs.
    /// </summary>
    public void SetFrametimeRefresh(int hz)
    {
        hz = hz is 10 or 30 or 60 ? hz : 30;
        if (hz == _ftHz) return;
        _ftHz = hz;
        if (_ftTimer != null) _ftTimer.Interval = TimeSpan.FromMilliseconds(1000.0 / hz);
    }

    public void Dispose()
    {
        _ftTimer?.Stop();
        Close();
    }

    /// <summary>
    /// Stops playback and clears both buffers; the next FeedFrametimes restarts the timer and
    /// re-primes each cursor.
    /// </summary>
    public void StopFrametimeStream()
    {
        _ftTimer?.Stop();
        _ftShown.Reset();
        _ftReal.Reset();
        FtGraphBox.Visibility = Visibility.Collapsed;
        FtRealGraphBox.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Real elapsed time is measured with Stopwatch instead of trusting Interval, because
    /// dispatcher ticks can arrive late. Each graph redraws only when Advance released new samples.
    /// </summary>
    private void OnFrametimeTick(object? sender, EventArgs e)
    {
        var now = System.Diagnostics.Stopwatch.GetTimestamp();
        var elapsedMs = System.Diagnostics.Stopwatch.GetElapsedTime(_ftLastTick, now).TotalMilliseconds;
        _ftLastTick = now;

        if (_ftShown.Advance(elapsedMs))
            DrawGraph(FtGraphBox, FtGraphLine, FtGraphScale, FtGraphScaleMid, FtGraphScaleMin,
                _ftShown.Display, minScale: 20, scaleStep: 10, headroom: 2.5, scaleFormat: "{0:F0}ms");
        if (_ftReal.Advance(elapsedMs))
            DrawGraph(FtRealGraphBox, FtRealGraphLine, FtRealGraphScale, FtRealGraphScaleMid, FtRealGraphScaleMin,
                _ftReal.Display, minScale: 20, scaleStep: 10, headroom: 2.5, scaleFormat: "{0:F0}ms");
    }

    private static void DrawGraph(System.Windows.Controls.Border box, System.Windows.Shapes.Polyline line,
        System.Windows.Controls.TextBlock scaleLabel, System.Windows.Controls.TextBlock midLabel,
        System.Windows.Controls.TextBlock minLabel, System.Collections.Generic.IReadOnlyList<double>? values,
        double minScale, double scaleStep, double headroom, string scaleFormat)
    {
        // At least two points are required, because the x step divides by Count - 1.
        if (values is not { Count: > 1 })
        {
            box.Visibility = Visibility.Collapsed;
            return;
        }

        box.Visibility = Visibility.Visible;

        // Ceiling = the median (typical) sample × headroom, rounded up to the step.
        // Samples above the ceiling pin to the top rather than disappearing.
        var sorted = new double[values.Count];
        for (int i = 0; i < values.Count; i++) sorted[i] = values[i];
        Array.Sort(sorted);
        // Sorting a copy leaves the caller's list untouched. For an even count this takes the
        // upper middle element. Example: median 16.7 ms × 2.5 = 41.75, above the floor of 20,
        // rounded up by 10 to 50, giving labels 50ms, 25ms and 0ms.
        double scale = Math.Max(sorted[sorted.Length / 2] * headroom, minScale);
        scale = Math.Ceiling(scale / scaleStep) * scaleStep;

        const double width = GraphPlotWidth;
        const double height = GraphPlotHeight;
        var pts = new System.Windows.Media.PointCollection(values.Count);
        // Example: 180 samples are spaced 260 / 179 ≈ 1.45 units apart, spanning the full width.
        double step = width / (values.Count - 1);
        for (int i = 0; i < values.Count; i++)
        {
            double v = values[i];
            if (v < 0) v = 0; else if (v > scale) v = scale;
            // Maps 0 to y = 55 and the ceiling to y = 1, keeping one unit inside each edge.
            // Example: v = 25 with scale 50 gives 56 − 27 − 1 = 28.
            double y = height - (v / scale) * (height - 2) - 1;
            pts.Add(new System.Windows.Point(i * step, y));
        }

        // Frozen, the point collection can no longer be modified once the Polyline holds it.
        pts.Freeze();
        line.Points = pts;
        // Invariant culture keeps the scale labels identical under any system locale.
        scaleLabel.Text = string.Format(CultureInfo.InvariantCulture, scaleFormat, scale);
        midLabel.Text = string.Format(CultureInfo.InvariantCulture, scaleFormat, scale / 2);
        minLabel.Text = string.Format(CultureInfo.InvariantCulture, scaleFormat, 0.0);
    }

    public void SetProcHeader(string text)
    {
        ProcHeader.Text = text ?? string.Empty;
        ProcHeader.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    public void ApplyPosition()
    {
        // AnchorRect is already in WPF units from SetGameAnchor. The default branch covers TopLeft
        // and any other value. Before layout, ActualWidth is 0, so right corners are corrected by
        // the SizeChanged call.
        var area = AnchorRect ?? SystemParameters.WorkArea;
        double width = ActualWidth, height = ActualHeight;
        switch (Corner)
        {
            case OverlayCorner.TopRight:
                Left = area.Right - width - ScreenMargin;
                Top = area.Top + ScreenMargin;
                break;
            case OverlayCorner.BottomLeft:
                Left = area.Left + ScreenMargin;
                Top = area.Bottom - height - ScreenMargin;
                break;
            case OverlayCorner.BottomRight:
                Left = area.Right - width - ScreenMargin;
                Top = area.Bottom - height - ScreenMargin;
                break;
            default:
                Left = area.Left + ScreenMargin;
                Top = area.Top + ScreenMargin;
                break;
        }
    }

    /// <summary>
    /// Must run once the handle exists, which is why it waits for SourceInitialized. Transparent
    /// plus layered lets mouse input pass through, tool window keeps it out of Alt+Tab, and
    /// no-activate stops it from taking focus.
    /// </summary>
    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        var hwnd = new WindowInteropHelper(this).Handle;
        int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
        exStyle |= WS_EX_TRANSPARENT | WS_EX_LAYERED | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
        SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(nint hWnd, int nIndex);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Explicit interface members forward straight to the Window's own visibility, Show and Hide.
    /// </summary>
    bool IOverlayWindow.IsVisible => IsVisible;

    void IOverlayWindow.Show() => Show();

    void IOverlayWindow.Hide() => Hide();
}
