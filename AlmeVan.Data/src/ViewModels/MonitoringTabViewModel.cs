/*
 * Runs the monitoring tab: it starts a background reading loop when the tab is selected and stops
 * it when the tab is left, but keeps the loop running while any detached view (CpuPop, GpuPop,
 * MoboPop) is open. The constructor subscribes to messenger events for tab changes, CPU view
 * sizing, grid sizing and closed pop-outs, and OnAppClosingAsync removes those subscriptions
 * before it closes the detached windows and stops the loop. Commands find the owning ListView by
 * walking up from the clicked ListViewItem, then highlight, unhighlight or copy the selected
 * SensorData rows. Column widths switch between Auto and star sizing from reported sizes, gated by
 * FinalWidth and _allowGridCheck.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.Views;


namespace AlmeVan.Data.ViewModels
{
    public class MonitoringTabViewModel : ViewModelBase, IMonitoringTabViewModel
    {
        /// <summary>
        /// Passed the view model and token in SetMonitorTask to run the reading loop; only the
        /// parameterised constructor assigns it.
        /// </summary>
        private readonly Monitoring _monitoring;
        /// <summary>
        /// Holds the running loop so that SetMonitorTask and OnUnloadAsync can await it after
        /// cancelling, and a new loop starts only once the previous one has finished.
        /// </summary>
        private Task _monitorTask;
        /// <summary>
        /// Width captured by AdjustWidth and used by Grid_SizeChanged as the threshold for
        /// switching column sizing.
        /// </summary>
        private double _statsOriginal;
        /// <summary>
        /// Shared with the loop and cancelled to stop it; because a cancelled source cannot be
        /// reused, ResetCts replaces it before each new loop.
        /// </summary>
        private CancellationTokenSource _monitorToken = new CancellationTokenSource();
        private bool _gpuHitVis = true;
        private bool _cpuHitVis = true;
        private bool _moboHitVis = true;
        /// <summary>
        /// Stays false until AdjustWidth records a width, so grid size reports that arrive earlier
        /// are ignored.
        /// </summary>
        private bool _allowGridCheck;
        /// <summary>
        /// The first columns start at Auto and the second columns at one star; Grid_SizeChanged
        /// changes these values.
        /// </summary>
        private GridLength _firstColumnWidth = GridLength.Auto;
        private GridLength _firstColumn2Width = GridLength.Auto;
        private GridLength _secondColumnWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _secondColumn2Width = new GridLength(1, GridUnitType.Star);
        private Cpu _selectedCpu;
        private Gpu? _selectedGpu;
        public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Monitor3.png";
        public string HeaderText { get; } = "Nav_Monitoring";
        public HardwareData Hardware { get; } = new HardwareData();
        /// <summary>
        /// Reads and writes the application-wide settings object, so assigning here replaces the
        /// monitoring settings for the whole application.
        /// </summary>
        public MonitoringSettings Options
        {
            get => App.AppData.Options.Monitoring;
            set { App.AppData.Options.Monitoring = value; OnPropertyChanged(nameof(Options)); }
        }
        public bool GpuHitVis
        {
            get => _gpuHitVis;
            set
            {
                _gpuHitVis = value;
                OnPropertyChanged(nameof(GpuHitVis));
            }
        }
        public bool CpuHitVis
        {
            get => _cpuHitVis;
            set
            {
                _cpuHitVis = value;
                OnPropertyChanged(nameof(CpuHitVis));
            }
        }
        public bool MoboHitVis
        {
            get => _moboHitVis;
            set { _moboHitVis = value; OnPropertyChanged(nameof(MoboHitVis)); }
        }
        /// <summary>
        /// True while the matching detached view is open; while any of these is set, load and
        /// unload leave the loop alone and ClearList keeps the detached view's data.
        /// </summary>
        public bool CpuPop { get; set; } = false;
        public bool GpuPop { get; set; } = false;
        public bool MoboPop { get; set; } = false;
        public bool TabSelected { get; set; }
        public GridLength FirstColumnWidth
        {
            get => _firstColumnWidth;
            set { _firstColumnWidth = value; OnPropertyChanged(nameof(FirstColumnWidth)); }
        }
        public GridLength FirstColumn2Width
        {
            get => _firstColumn2Width;
            set { _firstColumn2Width = value; OnPropertyChanged(nameof(FirstColumn2Width)); }
        }
        public GridLength SecondColumnWidth
        {
            get => _secondColumnWidth;
            set { _secondColumnWidth = value; OnPropertyChanged(nameof(SecondColumnWidth)); }
        }
        public GridLength SecondColumn2Width
        {
            get => _secondColumn2Width;
            set { _secondColumn2Width = value; OnPropertyChanged(nameof(SecondColumn2Width)); }
        }
        /// <summary>
        /// Must be true for AdjustWidth to act; OnUnloadAsync sets it back to false.
        /// </summary>
        public bool FinalWidth { get; set; } = false;
        public MonitoringTabViewModel()
        {

        }
        public MonitoringTabViewModel(Monitoring monitoring)
        {
            _monitoring = monitoring;
            // These handlers stay attached until OnAppClosingAsync detaches them.
            Messenger.Instance.TabChanged += OnTabChanged;
            Messenger.Instance.CPUview_SizeChanged += AdjustWidth;
            Messenger.Instance.Grid_SizeChanged += Grid_SizeChanged;
            HighLightCommandSet = new RelayCommand(OnHighLightCommandSet);
            HighLightCommandRemove = new RelayCommand(OnHighLightCommandRemove);
            CopyCommand = new RelayCommand(OnCopyCommand);
            Messenger.Instance.ClosedPop += Instance_ClosedPop;
        }
        /// <summary>
        /// When a detached view closes, the loop is stopped only if no view is still detached and
        /// the tab is not selected; the argument is not used.
        /// </summary>
        private async void Instance_ClosedPop(int obj)
        {
            if (!GpuPop && !CpuPop && !MoboPop && !TabSelected)
            {
                await OnUnloadAsync();
            }
        }
        public ICommand HighLightCommandSet { get; }
        public ICommand HighLightCommandRemove { get; }
        public ICommand CopyCommand { get; }
        /// <summary>
        /// Does nothing unless the parameter is a ListViewItem inside a ListView; only SensorData
        /// items whose flag differs are written, which avoids needless change notifications.
        /// </summary>
        private static void Highlight(object parameter, bool set)
        {
            if (parameter is ListViewItem listViewItem)
            {
                if (FindVisualParent<ListView>(listViewItem) is ListView listView)
                {
                    foreach (var item in listView.SelectedItems)
                    {
                        if (item is SensorData stats && stats.HighLight != set)
                            stats.HighLight = set;
                    }
                    // Clearing the selection after the loop, not during it, keeps SelectedItems
                    // unchanged while it is enumerated.
                    listView.UnselectAll();
                }
            }
        }
        private void OnHighLightCommandSet(object parameter) => Highlight(parameter, true);
        private void OnHighLightCommandRemove(object parameter) => Highlight(parameter, false);
        private void OnCopyCommand(object parameter)
        {
            if (parameter is ListViewItem listViewItem)
            {
                if (FindVisualParent<ListView>(listViewItem) is not ListView listView)
                    return;
                // With nothing selected, an empty string is placed on the clipboard.
                Clipboard.SetDataObject(GetClipboard(listView));
            }
        }
        /// <summary>
        /// Always includes the name and adds only the readings that have a value, for example name
        /// "Core 1", temperature 55 and clock 4200 give "Sensor: Core 1 , Current: 55 °C , Clock:
        /// 4200 MHz".
        /// </summary>
        private static string BuildStats(SensorData stats)
        {
            List<string> sensor =
            [
                "Sensor: " + stats.Name
            ];
            if (stats.TempCelsius.HasValue)
                sensor.Add($"Current: {stats.TempCelsius} °C");
            if (stats.TempMinCelsius.HasValue)
                sensor.Add($"Min: {stats.TempMinCelsius} °C");
            if (stats.TempMaxCelsius.HasValue)
                sensor.Add($"Max: {stats.TempMaxCelsius} °C");
            if (stats.Clock.HasValue)
                sensor.Add($"Clock: {stats.Clock} MHz");
            if (stats.Watt.HasValue)
                sensor.Add($"Power: {stats.Watt} W");
            if (stats.Volt.HasValue)
                sensor.Add($"Volt: {stats.Volt} V");
            if (stats.Usage.HasValue)
                sensor.Add($"Usage: {stats.Usage} %");
            if (stats.Memory.HasValue)
                sensor.Add($"Memory: {stats.Memory} MB");
            if (stats.Fan.HasValue)
                sensor.Add($"Fan: {stats.Fan} RPM");
            return string.Join(" , ", sensor);
        }
        /// <summary>
        /// Writes one line per selected SensorData in the order of SelectedItems and skips items of
        /// any other type.
        /// </summary>
        public static string GetClipboard(ListView view)
        {
            List<string> selected = [];
            foreach (var item in view.SelectedItems)
            {
                if (item is SensorData stats)
                    selected.Add(BuildStats(stats));
            }
            return string.Join(Environment.NewLine, selected);
        }
        /// <summary>
        /// Starts at the child's parent, so the child itself is never returned, and returns null
        /// when the root is reached without a match.
        /// </summary>
        private static T? FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent is not null and not T)
                parent = VisualTreeHelper.GetParent(parent);
            return (T?)parent;
        }
        /// <summary>
        /// Acts only when FinalWidth is set and CPU sensors exist; it sets the app-wide BlockEvent
        /// flag, which OnUnloadAsync clears, and enables the grid checks.
        /// </summary>
        private void AdjustWidth(double value)
        {
            if (FinalWidth && Hardware.CpuSensor.Count != 0)
            {
                App.AppData.BlockEvent = true;
                _statsOriginal = value;
                _allowGridCheck = true;
            }
        }
        /// <summary>
        /// The two checks are independent and can both apply, in which case the second one wins,
        /// for example with a stored width of 300, a view of 250 and usage of 320, the first
        /// columns go to Auto and then all four become one star.
        /// </summary>
        private void Grid_SizeChanged(double cpuViewActual, double cpuUsageActual)
        {
            if (!_allowGridCheck)
                return;
            if (cpuViewActual <= _statsOriginal)
            {
                // Comparing first avoids raising PropertyChanged when the width is already Auto.
                if (FirstColumnWidth != GridLength.Auto)
                    FirstColumnWidth = GridLength.Auto;
                if (FirstColumn2Width != GridLength.Auto)
                    FirstColumn2Width = GridLength.Auto;
            }
            if (_statsOriginal < cpuUsageActual)
            {
                FirstColumnWidth = new GridLength(1, GridUnitType.Star);
                FirstColumn2Width = new GridLength(1, GridUnitType.Star);
                SecondColumnWidth = new GridLength(1, GridUnitType.Star);
                SecondColumn2Width = new GridLength(1, GridUnitType.Star);
            }
        }
        /// <summary>
        /// Any tab other than this view model counts as leaving, which triggers the unload path.
        /// </summary>
        private async void OnTabChanged(object? selectedTab)
        {
            if (selectedTab is MonitoringTabViewModel)
            {
                TabSelected = true;
                await OnLoadAsync();
            }
            else
            {
                TabSelected = false;
                await OnUnloadAsync();
            }
        }
        /// <summary>
        /// Unsubscribes first, so events raised while the detached windows close no longer reach
        /// this instance.
        /// </summary>
        public async Task OnAppClosingAsync()
        {
            Messenger.Instance.TabChanged -= OnTabChanged;
            Messenger.Instance.CPUview_SizeChanged -= AdjustWidth;
            Messenger.Instance.Grid_SizeChanged -= Grid_SizeChanged;
            Messenger.Instance.ClosedPop -= Instance_ClosedPop;
            var gpuWindow = Application.Current.Windows.OfType<GpuTabView>().FirstOrDefault();
            var cpuWindow = Application.Current.Windows.OfType<CpuTabView>().FirstOrDefault();
            var moboWindow = Application.Current.Windows.OfType<MoboTabView>().FirstOrDefault();
            gpuWindow?.Close();
            cpuWindow?.Close();
            if (moboWindow == null)
            { }
            else
                moboWindow.Close();
            // The loop is stopped here only if no Pop flag is still set; the token is disposed
            // afterwards.
            await OnUnloadAsync();
            _monitorToken?.Dispose();
        }
        /// <summary>
        /// With no detached view, all hardware data is cleared, passing true; otherwise only the
        /// data whose view is not detached is cleared, passing false.
        /// </summary>
        private void ClearList()
        {
            if (!MoboPop && !CpuPop && !GpuPop)
            {
                Hardware?.ClearHardwareData();
                SelectedCpu?.ClearCpuData(true);
                SelectedGpu?.ClearGpuData(true);
            }
            else
            {
                if (!MoboPop)
                    Hardware.MotherboardSensor.ClearMotherboardData(true);
                if (!CpuPop)
                    SelectedCpu?.ClearCpuData(false);
                if (!GpuPop)
                    SelectedGpu?.ClearGpuData(false);
            }
        }
        /// <summary>
        /// Cancels and awaits the loop only when nothing is detached, but always clears the lists
        /// and resets BlockEvent and FinalWidth.
        /// </summary>
        private async Task OnUnloadAsync()
        {
            if (!GpuPop && !CpuPop && !MoboPop)
            {
                _monitorToken?.Cancel();
                if (_monitorTask != null)
                    await _monitorTask;
            }
            ClearList();
            App.AppData.BlockEvent = false;
            FinalWidth = false;
        }

        /// <summary>
        /// Raises PropertyChanged only when the reference actually changes.
        /// </summary>
        public Cpu SelectedCpu
        {
            get => _selectedCpu;
            set
            {
                if (_selectedCpu != value)
                {
                    _selectedCpu = value;
                    OnPropertyChanged(nameof(SelectedCpu));
                }
            }
        }

        public Gpu? SelectedGpu
        {
            get => _selectedGpu;
            set
            {
                if (_selectedGpu != value)
                {
                    _selectedGpu = value;
                    OnPropertyChanged(nameof(SelectedGpu));
                }
            }
        }
        /// <summary>
        /// Starts a loop only when no view is detached, because the unload path does not cancel the
        /// loop while a view is detached.
        /// </summary>
        public async Task OnLoadAsync()
        {
            if (!GpuPop && !CpuPop && !MoboPop)
                await SetMonitorTask();
        }
        /// <summary>
        /// If the current token is still live, it is cancelled and the old loop is awaited, so two
        /// loops never overlap from here; ResetCts then supplies a fresh source before the new loop
        /// starts on the thread pool.
        /// </summary>
        private async Task SetMonitorTask()
        {
            if (_monitorToken != null && !_monitorToken.IsCancellationRequested)
            {
                _monitorToken.Cancel();
                if (_monitorTask != null)
                    await _monitorTask;
            }
            ResetCts();
            _monitorTask = Task.Run(async () =>
            {
                // The lambda reads the _monitorToken field when it runs, which at that point is
                // the source created by ResetCts.
                await _monitoring.StartMonitorAsync(this, _monitorToken);
            }, _monitorToken.Token);
        }
        /// <summary>
        /// Replaces the source only when it is missing or already cancelled; a live source is kept.
        /// </summary>
        private void ResetCts()
        {
            if (_monitorToken == null || _monitorToken.IsCancellationRequested)
            {
                _monitorToken?.Dispose();
                _monitorToken = new CancellationTokenSource();
            }
        }
    }
}
