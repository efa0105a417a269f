/*
 * Runs the driver latency view: when its tab is selected, the monitor's Main loop starts on a
 * background task and a one-second dispatcher timer starts. On each tick the timer pulls
 * per-driver statistics and pending threshold events into observable collections, updates the four
 * live bars and appends one sample to the history chart. Leaving the tab asks the monitor to stop,
 * awaits the task and then stops the timer. _task is the shared state that keeps two sessions from
 * overlapping. Sorting works through the collections' default views, whose single sort description
 * is replaced on each column-header click.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels;

public class DpcMonitoringTabViewModel : ViewModelBase, IDpcMonitoringTabViewModel
{
    #region Fields and Properties
        
    private readonly DpcMonitor _dpcMonitor;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// The current monitor session, awaited before a new one starts or the app closes.
    /// </summary>
    private Task _task;

    /// <summary>
    /// One slot per history category, in LatencyHistory.Categories order; refilled in place on
    /// every tick before being appended.
    /// </summary>
    private readonly double[] _sample = new double[LatencyHistory.Categories.Length];
    /// <summary>
    /// Starts at 300 seconds, the middle entry of HistoryWindows.
    /// </summary>
    private int _historyWindowSeconds = 300;
    private int _historyRevision;
    private double _historyPeak;
    private bool _isInitializing;

    public bool TabSelected { get; set; }

    /// <summary>
    /// Builds a new list sorted by module name on every read.
    /// </summary>
    public IEnumerable<ModuleInfo> LoadedModules => _dpcMonitor.LoadedModules.OrderBy(m => m.ModuleName).ToList();
    /// <summary>
    /// The monitor's own list; LoadEventStats drains it on each tick.
    /// </summary>
    public List<EventInfo> ThresholdEvents => _dpcMonitor.ThresholdEvents2;
    public DpcSettings DpcSettings => App.AppData.Options.Dpc;
    public ObservableCollection<EventStatModel> EventStats { get; } = new();
    public ObservableCollection<EventStatModel> EventStatsThreshold { get; } = new();
    public ObservableCollection<LatencyBarModel> LiveBars { get; } = new();
    public LatencyHistory History { get; } = new();

    /// <summary>Live strip-chart timebase – 60 s, 5 min (default) or 15 min.</summary>
    public IReadOnlyList<int> HistoryWindows { get; } = new[] { 60, 300, 900 };

    public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Monitor3.png";
    public string HeaderText { get; } = "Nav_Dpc";
    public ICommand ColumnHeaderClickCommand { get; }
    public ICommand ThresholdColumnHeaderClickCommand { get; }
    public ICommand ClearThresholdCommand { get; }

    #endregion

    #region Init

    public DpcMonitoringTabViewModel()
    { }

    public DpcMonitoringTabViewModel(DpcMonitor dpcMonitor)
    {
        _dpcMonitor = dpcMonitor;

        // The default view is shared by every binding to EventStats, so sort descriptions set here
        // apply to the grid.
        EventStatsView = CollectionViewSource.GetDefaultView(EventStats);
        EventStatsView.SortDescriptions.Add(new SortDescription("Driver", ListSortDirection.Ascending));

        EventStatsThresholdView = CollectionViewSource.GetDefaultView(EventStatsThreshold);
        EventStatsThresholdView.SortDescriptions.Add(new SortDescription("Timestamp", ListSortDirection.Descending));
        
        Messenger.Instance.TabChanged += OnTabChanged;
        _dpcMonitor.WarmupCompleted += OnWarmupCompleted;

        ColumnHeaderClickCommand = new RelayCommand(OnColumnHeaderClicked);
        ThresholdColumnHeaderClickCommand = new RelayCommand(OnThresholdColumnHeaderClicked);
        ClearThresholdCommand = new RelayCommand(_ => EventStatsThreshold.Clear());
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // A DispatcherTimer raises Tick on the dispatcher thread, so Refresh can modify the bound
        // collections directly.
        _timer.Tick += (s, e) => Refresh();
        
        EventStats.Clear();
        EventStatsThreshold.Clear();

        // Headline bar groups, in the user's expected order: hardware interrupts first.
        LiveBars.Add(new LatencyBarModel { EventType = "Interrupt", Label = "Interrupts" });
        LiveBars.Add(new LatencyBarModel { EventType = "DPC", Label = "DPC" });
        LiveBars.Add(new LatencyBarModel { EventType = "TimerDPC", Label = "Timer DPC" });
        LiveBars.Add(new LatencyBarModel { EventType = "ThreadedDPC", Label = "Threaded DPC" });
    }

    private void OnModulesUpdated(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(LoadedModules));
    }

    /// <summary>
    /// Session warm-up is over - clear the "Initializing" state.
    /// </summary>
    private void OnWarmupCompleted(object sender, EventArgs e)
    {
        // WarmupCompleted may be raised off the UI thread, so the flag is marshalled onto the
        // dispatcher; with no application dispatcher it is set directly.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
            dispatcher.BeginInvoke(() => IsInitializing = false);
        else
        {
            IsInitializing = false;
        }
    }

    private bool _sortAscending = true;
    private string _lastSortColumn = "Driver";
    private bool _thresholdSortAscending = true;
    private string _lastThresholdSortColumn = "Timestamp";

    private void OnColumnHeaderClicked(object parameter)
    {
        if (parameter is not string columnName || string.IsNullOrEmpty(columnName))
            return;

        // Clicking the sorted column toggles its direction, and any other column starts ascending.
        // For example: Driver ascending, click Driver gives descending, then click Duration gives
        // ascending.
        if (_lastSortColumn == columnName)
            _sortAscending = !_sortAscending;
        else
        {
            _sortAscending = true;
            _lastSortColumn = columnName;
        }

        // Clearing first keeps exactly one sort key on the view.
        EventStatsView.SortDescriptions.Clear();
        EventStatsView.SortDescriptions.Add(new SortDescription(columnName, _sortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
    }
    private void OnThresholdColumnHeaderClicked(object parameter)
    {
        if (parameter is not string columnName || string.IsNullOrEmpty(columnName))
            return;

        if (_lastThresholdSortColumn == columnName)
            _thresholdSortAscending = !_thresholdSortAscending;
        else
        {
            _thresholdSortAscending = true;
            _lastThresholdSortColumn = columnName;
        }

        EventStatsThresholdView.SortDescriptions.Clear();
        EventStatsThresholdView.SortDescriptions.Add(new SortDescription(columnName, _thresholdSortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
    }

    public void LoadEventStats()
    {
        foreach (var evt in _dpcMonitor.GetEventStats())
        {
            // A row is identified by driver, offset and event type; a record with no match is
            // added as the monitor's object itself.
            var existingStat = EventStats.FirstOrDefault(e =>
                e.Driver == evt.Driver && e.Offset == evt.Offset && e.EventType == evt.EventType);

            if (existingStat != null)
            {
                // Warning and critical counts only ever rise here, so a lower count from the
                // monitor never shrinks the shown value; the durations and total are overwritten.
                if (existingStat.CriticalCount < evt.CriticalCount)
                    existingStat.CriticalCount = evt.CriticalCount;
                if (existingStat.WarningCount < evt.WarningCount)
                    existingStat.WarningCount = evt.WarningCount;
                existingStat.CurrentDuration = evt.CurrentDuration;
                existingStat.AvgDuration = evt.AvgDuration;
                existingStat.MaxDuration = evt.MaxDuration;
                existingStat.TotalCount = evt.TotalCount;
                continue;
            }

            EventStats.Add(evt);
        }
        // Walking backwards lets RemoveAt(i) run without shifting entries not yet visited.
        // Inserting each event at index 0 keeps the monitor's order at the top: [A,B,C] ends as
        // A,B,C above the older rows.
        lock (ThresholdEvents)
        for (var i = ThresholdEvents.Count - 1; i >= 0; i--)
        {
            var threadEvent = ThresholdEvents[i];
            // Timestamp is the time of this drain, so every event taken in one tick gets about the
            // same stamp.
            EventStatsThreshold.Insert(0, new EventStatModel
            {
                Timestamp = DateTime.Now,
                Driver = threadEvent.Driver,
                Duration = threadEvent.Duration,
                EventType = threadEvent.EventType,
                Offset = threadEvent.Offset,
                Routine = threadEvent.Routine,
                BaseAddress = threadEvent.BaseAddress,
                Version = threadEvent.Version,
                ProcessorNumber = threadEvent.ProcessorNumber
            });
            ThresholdEvents.RemoveAt(i);
        }
    }

    #endregion

    #region Methods

    public ICollectionView EventStatsView { get; }
    public ICollectionView EventStatsThresholdView { get; }
    public int HistoryRevision
    {
        get => _historyRevision;
        private set
        {
            _historyRevision = value;
            OnPropertyChanged(nameof(HistoryRevision));
        }
    }

    public int HistoryWindowSeconds
    {
        get => _historyWindowSeconds;
        set
        {
            // An unchanged window returns early; a new window recomputes the peak so the chart
            // scale follows it.
            if (_historyWindowSeconds == value)
                return;
            _historyWindowSeconds = value;
            OnPropertyChanged(nameof(HistoryWindowSeconds));
            HistoryPeak = History.Peak(value);
        }
    }

    public double HistoryPeak
    {
        get => _historyPeak;
        private set
        {
            _historyPeak = value;
            OnPropertyChanged(nameof(HistoryPeak));
        }
    }

    /// <summary>
    /// True while the DPC monitor is still warming up after the tab was selected.
    /// </summary>
    public bool IsInitializing
    {
        get => _isInitializing;
        set => SetProperty(ref _isInitializing, value);
    }

    private void Refresh()
    {
        // Collections are updated first, then the views are refreshed so sorting is reapplied
        // after in-place property changes.
        LoadEventStats();
        UpdateLiveBars();
        EventStatsView.Refresh();
        EventStatsThresholdView.Refresh();
    }

    /// <summary>
    /// Folds the monitor's live snapshot into the latency bars and the strip
    /// chart once per tick.
    /// </summary>
    private void UpdateLiveBars()
    {
        var live = _dpcMonitor.SnapshotLiveStats();

        foreach (var bar in LiveBars)
        {
            var entry = live.FirstOrDefault(s => s.EventType == bar.EventType);
            // A category missing from the snapshot reads 0, while HasData, Max and Driver keep
            // their earlier values.
            bar.Current = entry?.Current ?? 0;
            if (entry != null)
            {
                bar.HasData = true;
                // Max only grows, so it holds the highest latency seen for the category.
                if (entry.Max > bar.Max)
                    bar.Max = entry.Max;
                if (!string.IsNullOrEmpty(entry.Driver))
                    bar.Driver = entry.Driver;
            }

            ApplyBarLevel(bar);
        }

        RecordHistory();
    }

    private void RecordHistory()
    {
        for (var i = 0; i < LatencyHistory.Categories.Length; i++)
        {
            // A category with no matching bar is recorded as 0.
            var bar = LiveBars.FirstOrDefault(b => b.EventType == LatencyHistory.Categories[i]);
            _sample[i] = bar?.Current ?? 0;
        }

        History.Append(_sample);
        // Copying the revision raises a change notification so the chart knows new data arrived.
        HistoryRevision = History.Revision;
        HistoryPeak = History.Peak(HistoryWindowSeconds);
    }

    /// <summary>
    /// Maps the current latency onto the green / amber / red scale given by the
    /// configured warning and critical thresholds.
    /// </summary>
    private static void ApplyBarLevel(LatencyBarModel bar)
    {
        var dpc = App.AppData.Options.Dpc;
        // Any type other than TimerDPC and Interrupt, including DPC and ThreadedDPC, uses the DPC
        // thresholds.
        var (warning, critical) = bar.EventType switch
        {
            "TimerDPC" => (dpc.TimerDpcWarning, dpc.TimerDpcCritical),
            "Interrupt" => (dpc.InterruptWarning, dpc.InterruptCritical),
            _ => (dpc.DpcWarning, dpc.DpcCritical)
        };

        var value = bar.Current;
        // Example: warning 100 and critical 500; a value of 300 gives Level 1 and FillFraction
        // 0.6.
        bar.Level = value >= critical ? 2 : value >= warning ? 1 : 0;

        // The bar's 100 % mark is the category's critical threshold, so the fill
        // level itself shows how much headroom is left before "unsafe".
        var span = critical > 0 ? critical : 1000.0;
        // The fill is clamped to 1, so a value of 1200 against critical 500 fills the whole bar;
        // values of zero or below give 0.
        bar.FillFraction = value <= 0 ? 0 : Math.Min(value / span, 1);
    }

    private async void OnTabChanged(object selectedTab)
    {
        if (selectedTab is DpcMonitoringTabViewModel)
        {
            // The handler is attached on selection and removed on deselection, so it is only
            // active while the tab is shown.
            _dpcMonitor.ModulesUpdated += OnModulesUpdated;
            EventStats.Clear();
            TabSelected = true;

            // If a previous session is still shutting down after a quick tab switch, the new one
            // waits for it.
            if (_task != null)
                await _task;

            // The history is cleared in StartTimer, once any previous
            // session has finished.
            IsInitializing = true;
            // Main runs on the thread pool until StopProcessing ends it.
            _task = Task.Run(() => _dpcMonitor.Main());
            StartTimer();
        }
        else
        {
            _dpcMonitor.ModulesUpdated -= OnModulesUpdated;
            TabSelected = false;
            IsInitializing = false;
            // StopProcessing and the await run only while a session is running; the timer stops
            // once the task has finished.
            if (_task != null && !_task.IsCompleted)
            {
                _dpcMonitor.StopProcessing();
                await _task;
                StopTimer();
            }
        }
    }
    private void StartTimer()
    {
        // Runs only after any previous session has been awaited, so samples from that session do
        // not carry over into the new chart.
        History.Clear();
        HistoryRevision = History.Revision;
        HistoryPeak = 0;
        _timer.Start();
    }
    private void StopTimer() => _timer.Stop();
    public async Task OnAppClosingAsync()
    {
        // The unsubscribe happens first so a tab change during shutdown cannot start a new
        // session.
        Messenger.Instance.TabChanged -= OnTabChanged;
        StopTimer();
        if (_task != null && !_task.IsCompleted)
        {
            _dpcMonitor?.StopProcessing();
            await _task;
        }
    }

    #endregion

}
