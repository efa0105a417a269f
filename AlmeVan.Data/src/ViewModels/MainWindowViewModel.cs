/*
 * Main window model that holds the tab view models in display order and reacts to tab changes. It
 * answers messenger events that enable the window, close the application or jump to the overlay
 * tab. A DispatcherTimer refreshes drive information every four seconds, but only while the Home
 * or Tools tab is selected. Other commands toggle the tab strip, open the log window, change the
 * monitoring export path and open external pages.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.Views;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data.ViewModels;

public class MainWindowViewModel : ViewModelBase, IMainWindowViewModel
{
    private readonly DispatcherTimer _timer = new();
    private readonly DetectSSD _detectSSD = new();
    private readonly IWindowService _windowService;
    private readonly IApplicationService _applicationService;

    public string Version { get; } = App.AppData.Version;

    /// <summary>
    /// Builds every tab itself, passing null where a tab takes a dependency; services, commands and
    /// timer setup stay unset.
    /// </summary>
    public MainWindowViewModel()
    {
        Tabs =
        [
            new HomeTabViewModel(null!),
            new RegistryTabViewModel(),
            new FileTabViewModel(),
            new RepairTabViewModel(),
            new ToolsTabViewModel(),
            new OptimizerTabViewModel(),
            new DpcMonitoringTabViewModel(),
            new MonitoringTabViewModel(null!),
            new VramTabViewModel(),
            new OverlayTabViewModel(),
            new AboutTabViewModel()
        ];
    }

    public MainWindowViewModel(IWindowService windowService, IApplicationService applicationService,
        IHomeTabViewModel homeTabViewModel, IRegistryTabViewModel registryTabViewModel,
        IFileTabViewModel fileTabViewModel, IRepairTabViewModel repairTabViewModel,
        IToolsTabViewModel toolsTabViewModel, IOptimizerTabViewModel optimizerTabViewModel,
        IDpcMonitoringTabViewModel dpcMonitoringTabViewModel, IMonitoringTabViewModel monitoringTabViewModel,
        IVramTabViewModel vramTabViewModel, IOverlayTabViewModel overlayTabViewModel,
        IAboutTabViewModel aboutTabViewModel)
    {
        // This order is the tab order, and the first entry, the home tab, becomes the initial
        // selection.
        Tabs =
        [
            homeTabViewModel, registryTabViewModel, fileTabViewModel,
            repairTabViewModel, toolsTabViewModel, optimizerTabViewModel,
            dpcMonitoringTabViewModel, monitoringTabViewModel, vramTabViewModel,
            overlayTabViewModel, aboutTabViewModel
        ];
        EnableMain = true;
        TabVisibility = Visibility.Visible;
        ToolTipTab = "Hide all Tabs";
        ExportVisible = Visibility.Collapsed;
        TabImage = "pack://application:,,,/AlmeVan;component/Ressources/Collapse_Arrows.png";

        _applicationService = applicationService;
        _windowService = windowService;
        // Assigning SelectedTab here already runs OnTabChanged, which sends the tab-changed
        // message and, because this is the home tab, starts _timer.
        SelectedTab = Tabs.FirstOrDefault();
        // These messenger events let other parts of the program disable the whole window, trigger
        // shutdown and request the overlay tab.
        Messenger.Instance.EnableMain += EnableTabs;
        Messenger.Instance.AppClosing += AppClosing;
        Messenger.Instance.SelectOverlayTab += OnSelectOverlayTab;

        CloseWindowCommand = new RelayCommand(OnCloseWindow);
        ChangeLocationCommand = new RelayCommand(OnChangeLocation);
        DiscordClickCommand = new RelayCommand(ExecuteDiscordClick);
        DonateClickCommand = new RelayCommand(ExecuteDonateClick);
        TabVisibilityCommand = new RelayCommand(OnTabVisibilityCommand);
        // The log command reports that it can run only while no LogsViewerView window is open.
        OpenLogCommand = new RelayCommand(ExecuteOpenLogCommand, CanExecuteOpenLogCommand);

        AutoDriveInfo();
    }

    public ICommand OpenLogCommand { get; }
    public ICommand DonateClickCommand { get; }
    public ICommand DiscordClickCommand { get; }
    public ICommand CloseWindowCommand { get; }
    public ICommand ChangeLocationCommand { get; }
    public ICommand TabVisibilityCommand { get; }

    public ObservableCollection<object> Tabs { get; }

    public object? SelectedTab
    {
        get => field;
        set
        {
            if (field == value) return; // Guard gegen redundante Tab-Events
            field = value;
            OnPropertyChanged();
            // OnTabChanged runs only on a real change, after listeners have already been told
            // about the new value.
            OnTabChanged();
        }
    }

    public string? TabImage
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    public Visibility TabVisibility
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    public string? ToolTipTab
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    public bool EnableMain
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    }

    public Options? Options
    {
        get => App.AppData.Options;
        set
        {
            App.AppData.Options = value;
            OnPropertyChanged();
        }
    }

    public Visibility ExportVisible
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Switches between the two states, and each branch sets the visibility, tooltip and arrow
    /// image together.
    /// </summary>
    private void OnTabVisibilityCommand()
    {
        if (TabVisibility == Visibility.Visible)
        {
            TabVisibility = Visibility.Collapsed;
            ToolTipTab = "Show all Tabs";
            TabImage = "pack://application:,,,/AlmeVan;component/Ressources/Expand_Arrows.png";
        }
        else
        {
            TabVisibility = Visibility.Visible;
            ToolTipTab = "Hide all Tabs";
            TabImage = "pack://application:,,,/AlmeVan;component/Ressources/Collapse_Arrows.png";
        }
    }

    /// <summary>
    /// Async void handler for the messenger event; the timer is stopped first so no drive refresh
    /// ticks while the application shuts down.
    /// </summary>
    public async void AppClosing()
    {
        if (_timer.IsEnabled) _timer.Stop();
        await _applicationService.ShutDownAsync();
    }

    /// <summary>
    /// Opens the invite link through the shell, which hands it to the default browser.
    /// </summary>
    private void ExecuteDiscordClick() =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            { FileName = "https://discord.gg/INVITE_CODE", UseShellExecute = true });

    private void ExecuteOpenLogCommand() => _windowService.ShowLogWindow();

    private void OnChangeLocation()
    {
        // A null ExportPath gives a null InitialDirectory, which leaves the starting folder to the
        // dialog.
        var dialog = new SaveFileDialog
        {
            FileName = "SensorData.json",
            Title = "Select new location",
            Filter = "JSON Files (*.json)|*.json|All Files (*.*)|*.*",
            DefaultExt = ".json",
            CheckFileExists = false,
            InitialDirectory = Path.GetDirectoryName(App.AppData.Options?.Monitoring.ExportPath)
        };
        // A cancelled dialog leaves ExportPath unchanged, and the chosen file does not need to
        // exist yet.
        if (dialog.ShowDialog() == true) App.AppData.Options!.Monitoring.ExportPath = dialog.FileName;
    }

    private bool CanExecuteOpenLogCommand() => !Application.Current.Windows.OfType<LogsViewerView>().Any();

    private void ExecuteDonateClick() =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "https://www.paypal.com/donate?hosted_button_id=DONATE_BUTTON_ID",
            UseShellExecute = true
        });

    private void EnableTabs(bool value) => EnableMain = value;

    private void OnSelectOverlayTab()
    {
        OverlayTabViewModel? overlay = Tabs.OfType<OverlayTabViewModel>().FirstOrDefault();
        if (overlay == null || SelectedTab == overlay) return;
        // Kann von einem Hintergrund-Thread aufgerufen werden → ueber den Dispatcher wechseln.
        Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
        // BeginInvoke queues the switch without waiting, so the calling thread is not blocked.
        if (dispatcher != null && !dispatcher.CheckAccess()) dispatcher.BeginInvoke(() => SelectedTab = overlay);
        else SelectedTab = overlay;
    }

    /// <summary>
    /// Every change is broadcast and updates export visibility. The drive timer then runs only on
    /// the Home and Tools tabs and is stopped elsewhere, so drives are not polled while other tabs
    /// are shown.
    /// </summary>
    private void OnTabChanged()
    {
        Messenger.Instance.SendTabChanged(SelectedTab);
        SetExportVisibility();
        if (SelectedTab is HomeTabViewModel or ToolsTabViewModel)
        {
            if (!_timer.IsEnabled) _timer.Start();
            if (SelectedTab is ToolsTabViewModel tools)
            {
                // Preselects the first SSD for trim. Example: with drives [HDD, SSD], the SSD is
                // selected, trim is enabled and the no-SSD notice is hidden; with no SSD, the
                // selection is null, trim is off and the notice is shown.
                Drives? ssd = tools.DriveInfo.FirstOrDefault(d => d.Ssd);
                tools.SelectedDrive = ssd;
                tools.TrimEnable = ssd != null;
                tools.NoSsdVisibility = ssd == null ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        else
        {
            if (_timer.IsEnabled) _timer.Stop();
        }
    }

    private void SetExportVisibility() =>
        ExportVisible = SelectedTab is MonitoringTabViewModel ? Visibility.Visible : Visibility.Collapsed;

    private void OnCloseWindow() => _windowService.CloseWindow(this);

    /// <summary>
    /// Reads drive information once immediately, then again on each four-second tick;
    /// DispatcherTimer ticks run on the dispatcher thread.
    /// </summary>
    private void AutoDriveInfo()
    {
        SystemInfo.GetDriveInfo(_detectSSD);
        _timer.Interval = TimeSpan.FromSeconds(4);
        _timer.Tick += (_, _) => SystemInfo.GetDriveInfo(_detectSSD);
        _timer.Start();
    }
}
