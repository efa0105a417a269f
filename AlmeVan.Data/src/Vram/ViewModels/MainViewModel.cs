/*
 * Polls graphics memory for one adapter every two seconds and exposes the results as bindable
 * properties for a WPF window. Each refresh runs on a thread-pool thread. It reads the adapter
 * through the provider, asks the process analyzer for the heavy processes on it, scores health,
 * feeds the session monitor and overlay analyzer, and then applies every property write in one
 * dispatcher call. An Interlocked flag keeps timer ticks, adapter switches, language changes and
 * post-kill refreshes from running at the same time. Session, leak and cleanup events arrive
 * separately and are also marshalled to the UI thread, and Dispose unhooks them all before
 * releasing the owned helpers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AlmeVan.Data.Localization;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Vram;
using AlmeVan.Data.Vram.Core;
using AlmeVan.Data.Vram.Interop;
using AlmeVan.Data.Vram.Models;

namespace AlmeVan.Data.Vram.ViewModels;

/// <summary>
/// State changes only through Set, which raises PropertyChanged just when a value differs, so
/// repeated equal readings send no notification; every property except StatusMessage can be written
/// only from inside this class.
/// </summary>
public sealed class MainViewModel : INotifyPropertyChanged, IDisposable
{
    private readonly VramInfoProvider _provider;
    private readonly VramProcessAnalyzer _processAnalyzer;
    private readonly GameSessionMonitor _sessionMonitor;
    private Timer? _refreshTimer;
    private bool _disposed;

    // 防止前一次查询尚未完成时叠加查询
    private int _refreshInProgress;

    private string _adapterName = "—";
    private string _driverVersion = string.Empty;
    private double _usedMb;
    private double _sharedMb;
    /// <summary>
    /// Starts at 1, the same floor RefreshNow applies to the total, so the budget is never zero
    /// even before the first query.
    /// </summary>
    private double _budgetMb = 1;
    private double _availableMb;
    private double _usagePercent;
    private string _healthMessage = string.Empty;
    private string _statusMessage = Loc.T("Status_Init");
    private bool _isBusy;
    /// <summary>
    /// Stays true until the first refresh either succeeds or fails; both paths clear it.
    /// </summary>
    private bool _isInitializing = true;
    private string _processStatus = string.Empty;

    // Game session
    private bool _isGameSessionActive;
    private string _gameSessionName = string.Empty;
    private string _gameSessionDuration = string.Empty;
    private double _gameSessionVramMb;
    private double _gameSessionPeakMb;

    // Leak banner
    private bool _leakBannerVisible;
    private string _leakSummary = string.Empty;
    private string _leakDetail = string.Empty;

    // Cleanup banner
    private bool _cleanupBannerVisible;
    private string _cleanupMessage = string.Empty;
    private double _cleanupReleasedMb;

    // Overlay summary
    private string _overlaySummary = string.Empty;
    private bool _hasOverlayWarning;
    private bool _hasActiveOverlay;
    private string _overlayTooltip = string.Empty;

    public string AdapterName
    {
        get => _adapterName;
        private set => Set(ref _adapterName, value);
    }

    public string DriverVersion
    {
        get => _driverVersion;
        private set => Set(ref _driverVersion, value);
    }

    public double UsedMb
    {
        get => _usedMb;
        private set => Set(ref _usedMb, value);
    }

    public double SharedMb
    {
        get => _sharedMb;
        private set => Set(ref _sharedMb, value);
    }

    public double BudgetMb
    {
        get => _budgetMb;
        private set => Set(ref _budgetMb, value);
    }

    public double AvailableMb
    {
        get => _availableMb;
        private set => Set(ref _availableMb, value);
    }

    public double UsagePercent
    {
        get => _usagePercent;
        private set => Set(ref _usagePercent, value);
    }

    public string HealthMessage
    {
        get => _healthMessage;
        private set => Set(ref _healthMessage, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => Set(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => Set(ref _isBusy, value);
    }

    public bool IsInitializing
    {
        get => _isInitializing;
        private set => Set(ref _isInitializing, value);
    }

    public string ProcessStatus
    {
        get => _processStatus;
        private set => Set(ref _processStatus, value);
    }

    public bool IsGameSessionActive
    {
        get => _isGameSessionActive;
        private set => Set(ref _isGameSessionActive, value);
    }

    public string GameSessionName
    {
        get => _gameSessionName;
        private set => Set(ref _gameSessionName, value);
    }

    public string GameSessionDuration
    {
        get => _gameSessionDuration;
        private set => Set(ref _gameSessionDuration, value);
    }

    public double GameSessionVramMb
    {
        get => _gameSessionVramMb;
        private set => Set(ref _gameSessionVramMb, value);
    }

    public double GameSessionPeakMb
    {
        get => _gameSessionPeakMb;
        private set => Set(ref _gameSessionPeakMb, value);
    }

    public bool LeakBannerVisible
    {
        get => _leakBannerVisible;
        private set => Set(ref _leakBannerVisible, value);
    }

    public string LeakSummary
    {
        get => _leakSummary;
        private set => Set(ref _leakSummary, value);
    }

    public string LeakDetail
    {
        get => _leakDetail;
        private set => Set(ref _leakDetail, value);
    }

    public bool CleanupBannerVisible
    {
        get => _cleanupBannerVisible;
        private set => Set(ref _cleanupBannerVisible, value);
    }

    public string CleanupMessage
    {
        get => _cleanupMessage;
        private set => Set(ref _cleanupMessage, value);
    }

    public double CleanupReleasedMb
    {
        get => _cleanupReleasedMb;
        private set => Set(ref _cleanupReleasedMb, value);
    }

    public string OverlaySummary
    {
        get => _overlaySummary;
        private set => Set(ref _overlaySummary, value);
    }

    public bool HasOverlayWarning
    {
        get => _hasOverlayWarning;
        private set => Set(ref _hasOverlayWarning, value);
    }

    public bool HasActiveOverlay
    {
        get => _hasActiveOverlay;
        private set => Set(ref _hasActiveOverlay, value);
    }

    public string OverlayTooltip
    {
        get => _overlayTooltip;
        private set => Set(ref _overlayTooltip, value);
    }

    public ObservableCollection<ProcessVramViewModel> Processes { get; } = new();
    public ObservableCollection<GpuAdapter> Adapters { get; } = new();

    /// <summary>
    /// Computed from Adapters, which is filled only in the constructor, so its value is fixed once
    /// construction ends and never needs a change notification.
    /// </summary>
    public bool ShowAdapterSelector => Adapters.Count > 1;

    private GpuAdapter? _selectedAdapter;
    public GpuAdapter? SelectedAdapter
    {
        get => _selectedAdapter;
        set
        {
            // Set returns false for the same adapter, so reselecting it triggers no query; a null
            // selection keeps the previous LUID.
            if (!Set(ref _selectedAdapter, value)) return;
            if (value is null) return;
            _selectedLuid = value.Luid;
            // Runs on the pool so the binding setter never waits for a query; if a refresh is
            // already running this one is skipped, and the new LUID is used on the next tick.
            _ = Task.Run(RefreshNow);
        }
    }

    /// <summary>
    /// Written on the UI thread and read at the start of each refresh on a pool thread.
    /// </summary>
    private LUID? _selectedLuid;

    public RelayCommand CloseLeakBannerCommand { get; private set; }
    public RelayCommand CloseCleanupBannerCommand { get; private set; }
    public MainViewModel()
    {
        foreach (var adapter in GpuAdapters.Enumerate())
            Adapters.Add(adapter);

        // The first enumerated adapter is the default; with none, both selection and LUID stay
        // null.
        _selectedAdapter = Adapters.Count > 0 ? Adapters[0] : null;
        _selectedLuid = _selectedAdapter?.Luid;

        _provider = new VramInfoProvider(_selectedLuid);
        _processAnalyzer = new VramProcessAnalyzer();
        _sessionMonitor = new GameSessionMonitor();
        CloseLeakBannerCommand = new RelayCommand(() => LeakBannerVisible = false);
        CloseCleanupBannerCommand = new RelayCommand(() => CleanupBannerVisible = false);

        // Loc.Instance keeps a reference to this view model through this handler until Dispose
        // removes it.
        Loc.Instance.PropertyChanged += OnLanguageChanged;

        _sessionMonitor.SessionTracker.SessionStarted += OnSessionStarted;
        _sessionMonitor.SessionTracker.SessionEnded += OnSessionEnded;
        _sessionMonitor.LeakDetector.LeakDetected += OnLeakDetected;
        _sessionMonitor.CleanupDetector.CleanupOpportunityDetected += OnCleanupOpportunity;

        // Created last, after every handler is attached; due time zero starts the first refresh at
        // once, then every two seconds.
        _refreshTimer = new Timer(_ => RefreshNow(), null, TimeSpan.Zero, TimeSpan.FromSeconds(2));
    }

    private void OnLanguageChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change of CurrentLanguage re-runs the refresh, which rebuilds every localized
        // string.
        if (e.PropertyName != nameof(Loc.CurrentLanguage)) return;
        _ = Task.Run(RefreshNow);
    }

    private void RefreshNow()
    {
        // Interlocked 保护：上一次 refresh 还没完成，跳过本次
        if (Interlocked.Exchange(ref _refreshInProgress, 1) == 1) return;
        try
        {
            // Copied once so SetAdapter and GetHeavyProcesses see the same adapter even if the
            // selection changes mid-refresh.
            var luid = _selectedLuid;
            if (luid.HasValue)
                _provider.SetAdapter(luid.Value);

            // Any exception from here through the UI block ends in the catch below and shows up as
            // an error status.
            var info = _provider.Query();

            var leakers = _processAnalyzer.GetHeavyProcesses(info, luid);
            var health = VramHealthEvaluator.Evaluate(info, leakers);

            // Evaluate game session
            _sessionMonitor.Update(info, leakers, DateTime.Now);
            // Built from the same heavy-process list outside the dispatcher, so the UI thread only
            // formats text.
            var overlayReport = _sessionMonitor.OverlayAnalyzer.Analyze(leakers);

            // Invoke blocks this pool thread until the UI applies the batch, so the guard flag
            // stays set until then. When Application.Current is null the batch is skipped without
            // error.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                AdapterName = info.AdapterName;
                DriverVersion = info.DriverVersion;
                UsedMb = info.SystemUsageMb;
                SharedMb = info.SystemSharedMb;
                // A reported total of 0 MB becomes 1, keeping the budget positive.
                BudgetMb = Math.Max(info.TotalVramMb, 1);
                AvailableMb = info.FreeVramMb;
                // A ratio of 0.75 becomes 75.
                UsagePercent = info.UsageRatio * 100;
                HealthMessage = health.Message;
                StatusMessage = Loc.T("Status_Updated", DateTime.Now.ToString("HH:mm:ss"));
                IsInitializing = false;

                // The list is rebuilt on every refresh, so each row is a new ProcessVramViewModel
                // wired to KillProcess.
                Processes.Clear();
                foreach (var p in leakers)
                {
                    Processes.Add(new ProcessVramViewModel(p, KillProcess));
                }

                // Empty-state hint row inside the list
                if (leakers.Count == 0 && info.SystemUsageMb > 500)
                    ProcessStatus = Loc.T("Proc_NoneHint");
                else
                    ProcessStatus = string.Empty;

                // Game session UI
                var session = _sessionMonitor.SessionTracker.CurrentSession;
                // When no session is running only the flag changes; name, duration and VRAM keep
                // their last values.
                IsGameSessionActive = session is not null;
                if (session is not null)
                {
                    GameSessionName = session.GameName;
                    GameSessionDuration = FormatDuration(session.Duration);
                    GameSessionVramMb = session.CurrentVramMb;
                    GameSessionPeakMb = session.PeakVramMb;
                }

                // Overlay summary
                if (overlayReport.Overlays.Count > 0)
                {
                    // One segment per overlay, joined by a spaced bar; the VRAM template is used
                    // when the overlay has VRAM data, otherwise the GPU-percent template.
                    OverlaySummary = string.Join("  |  ",
                        overlayReport.Overlays.Select(o =>
                            o.HasVramData
                                ? Loc.T("Overlay_Part_Vram", o.OverlayName, o.TotalMb, o.ImpactLabel)
                                : Loc.T("Overlay_Part_Gpu", o.OverlayName, o.GpuPercent, o.ImpactLabel)));
                    HasOverlayWarning = overlayReport.HasWarning;
                    HasActiveOverlay = overlayReport.HasActiveOverlay;
                    // Only overlays with a non-empty tooltip get a bullet line, one per line.
                    OverlayTooltip = string.Join("\n", overlayReport.Overlays
                        .Where(o => !string.IsNullOrEmpty(o.Tooltip))
                        .Select(o => $"• {o.OverlayName}: {o.Tooltip}"));
                }
                else
                {
                    // All four overlay properties are cleared together so no warning outlives its
                    // overlays.
                    OverlaySummary = string.Empty;
                    HasOverlayWarning = false;
                    HasActiveOverlay = false;
                    OverlayTooltip = string.Empty;
                }
            });
        }
        catch (Exception ex)
        {
            // Only the status and the initializing flag change here; the figures keep the values
            // from the last successful refresh.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                StatusMessage = Loc.T("Status_Error", ex.Message);
                IsInitializing = false;
            });
        }
        finally
        {
            // Cleared in finally so a failed refresh cannot block later ones.
            Interlocked.Exchange(ref _refreshInProgress, 0);
        }
    }

    /// <summary>
    /// Event handlers may be raised off the UI thread, so each one marshals through the dispatcher.
    /// </summary>
    private void OnSessionStarted(object? sender, GameSession session)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            IsGameSessionActive = true;
            GameSessionName = session.GameName;
            // A session that has just started shows the same m:ss shape FormatDuration gives for
            // short durations.
            GameSessionDuration = "0:00";
            GameSessionVramMb = session.CurrentVramMb;
            GameSessionPeakMb = session.PeakVramMb;
        });
    }

    private void OnSessionEnded(object? sender, GameSession session)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            IsGameSessionActive = false;
            // The session summary stays in HealthMessage only until the next refresh writes
            // health.Message again, at most about two seconds later.
            HealthMessage = Loc.T("Session_Ended", session.GameName, FormatDuration(session.Duration), session.PeakVramMb, session.StutterCount);
        });
    }

    private void OnLeakDetected(object? sender, VramLeakEvent e)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            // A later leak overwrites the text; the banner stays up until CloseLeakBannerCommand
            // hides it.
            LeakSummary = Loc.T("Leak_Summary", e.ProcessName);
            LeakDetail = e.Message;
            LeakBannerVisible = true;
        });
    }

    private void OnCleanupOpportunity(object? sender, PostGameCleanupOpportunity e)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            // Like the leak banner, each new opportunity overwrites the text and stays visible
            // until it is closed.
            CleanupReleasedMb = e.ReleasedMb;
            CleanupMessage = e.Message;
            CleanupBannerVisible = true;
        });
    }

    /// <summary>
    /// 1 h 5 min 30 s gives "1h05m", dropping the seconds; 4 min 7 s gives "4:07".
    /// </summary>
    private static string FormatDuration(TimeSpan t) =>
        t.TotalHours >= 1
            ? $"{(int)t.TotalHours}h{t.Minutes:D2}m"
            : $"{t.Minutes}:{t.Seconds:D2}";

    private void KillProcess(ProcessVramViewModel vm)
    {
        // MessageBoxResult.No is the default button, so anything other than an explicit Yes
        // cancels.
        if (MessageBox.Show(
                Loc.T("Kill_Confirm_Msg", vm.ProcessName),
                Loc.T("Kill_Confirm_Title"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            return;

        try
        {
            // A process that has already exited makes the lookup throw, and that failure is
            // reported through Kill_Failed.
            using var proc = System.Diagnostics.Process.GetProcessById(vm.ProcessId);
            proc.Kill();
            // Waits at most 3000 ms on the calling thread before reporting.
            proc.WaitForExit(3000);
            StatusMessage = Loc.T("Kill_Success", vm.ProcessName);
        }
        catch (Exception ex)
        {
            StatusMessage = Loc.T("Kill_Failed", vm.ProcessName, ex.Message);
        }

        // The follow-up refresh removes the ended process from the list and soon replaces the kill
        // message with the usual update status.
        _ = Task.Run(RefreshNow);
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the property name. Equals compares by value, so for doubles and
    /// strings an unchanged reading sends nothing.
    /// </summary>
    private bool Set<T>(
        ref T field,
        T value,
        [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        // The bool result lets callers such as SelectedAdapter act only on real changes.
        if (Equals(field, value)) return false;
        field = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        return true;
    }

    /// <summary>
    /// Stops future ticks only; a refresh that is already running still finishes.
    /// </summary>
    public void Pause() => _refreshTimer?.Change(Timeout.Infinite, Timeout.Infinite);
    /// <summary>
    /// Restarts with an immediate tick, then repeats every two seconds.
    /// </summary>
    public void Resume() => _refreshTimer?.Change(TimeSpan.Zero, TimeSpan.FromSeconds(2));

    public void Dispose()
    {
        // The _disposed flag makes repeated calls harmless.
        if (_disposed) return;
        _disposed = true;
        // Handlers are removed before the timer and helpers are released, so no event reaches this
        // object after teardown begins.
        Loc.Instance.PropertyChanged -= OnLanguageChanged;
        _sessionMonitor.SessionTracker.SessionStarted -= OnSessionStarted;
        _sessionMonitor.SessionTracker.SessionEnded -= OnSessionEnded;
        _sessionMonitor.LeakDetector.LeakDetected -= OnLeakDetected;
        _sessionMonitor.CleanupDetector.CleanupOpportunityDetected -= OnCleanupOpportunity;

        // Disposing the timer stops new ticks; a callback that is already running may still
        // finish.
        _refreshTimer?.Dispose();
        _refreshTimer = null;
        _processAnalyzer.Dispose();
        _sessionMonitor.Dispose();
        _provider.Dispose();
    }
}
