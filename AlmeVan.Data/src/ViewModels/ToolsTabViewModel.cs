/*
 * Backs the Tools tab. Each button is a command that either calls a static routine on Tools or
 * RegTools, or asks the injected window service to open a helper window. Each On/Off toggle keeps
 * a boolean and its negation in step so that both of its controls refresh together. Helper-window
 * commands are disabled while a window of that type is already open, or when the Windows build is
 * too old. Each time the shared Messenger reports that this tab was selected, the MSI state and
 * the Windows Update service state are read again, so the displayed flags follow changes made
 * outside the app.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.Views;
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.ViewModels
{
    public class ToolsTabViewModel : ViewModelBase, IToolsTabViewModel
    {
        /// <summary>
        /// Set only by the constructor that receives a window service; the commands that open
        /// helper windows call into it.
        /// </summary>
        private readonly IWindowService _windowService;
        /// <summary>
        /// Environment.NewLine gives the line breaks of the multi-line tooltip shown for the
        /// Windows 11 option.
        /// </summary>
        private string _toolTipWin11 = "Description: By default in Windows 11, if a window owning process becomes fully occluded, minimized," + Environment.NewLine
                                    + "or otherwise non-visible to the end user, and non-audible, Windows may automatically ignore the timer" + Environment.NewLine
                                    + "resolution request and thus does not guarantee a higher resolution than the default system resolution." + Environment.NewLine
                                    + "You can disable this with this tool.";
        private string _toolTipGlobalTimer = "(Default value = Disabled/Unchecked) Restore old global timer resolution functionality from Windows 10";
        private string _repairResult = "";
        private string _restoreStatus = "";

        /// <summary>
        /// ExecuteTrimCommand swaps this text while a TRIM runs and writes the same literal back
        /// afterwards, so a change here must be mirrored there.
        /// </summary>
        private string _trimButton = "TRIM Selected Drive"; // default text

        private bool _restoreOnEnable;
        private bool _restoreOffEnable;

        /// <summary>
        /// The update flags start as "enabled" until CheckService reads the real wuauserv state on
        /// the first tab selection; from then on the two flags are always written as opposites.
        /// </summary>
        private bool _updateEnabled = true;
        private bool _hitUpdateON;

        private bool _hitUpdateOFF;
        private bool _updateDisabled;


        /// <summary>
        /// The initial MSI pair before the tab is first selected and RegTools.IsMSIEnabled is
        /// handed this view model.
        /// </summary>
        private bool _msiEnabled;
        private bool _msiDisabled = true;
        private bool _trimEnable = true;

        /// <summary>
        /// _isOn backs the automatic-reboot toggle and _updateIsOn the Windows Update toggle. Both
        /// are set to true in the window-service constructor without calling Tools; CheckService
        /// then reads _updateIsOn from the service each time the tab is selected.
        /// </summary>
        private bool _isOn;
        private bool _updateIsOn;

        private string _winsxsResult = "";
        private int _progressBarWinsxs;
        private string _winsxsName = "";
        private System.Windows.Visibility _visibleProgressWinsxs = Visibility.Hidden;
        private System.Windows.Visibility _winsxsVisibleBlock = Visibility.Visible;
        private System.Windows.Visibility _winsxsVisibleBTN = Visibility.Visible;
        private System.Windows.Visibility _winsxsVisibleAnime = Visibility.Hidden;

        private System.Windows.Visibility _noSsdVisibility = Visibility.Hidden;

        private Brush _winsxsAnimeBackground;
        private Drives _selectedDrive;

        /// <summary>
        /// Returns the application-wide drive collection itself on every read, so drives added or
        /// removed there show up in the list.
        /// </summary>
        public ObservableCollection<Drives> DriveInfo => App.AppData.DriveCollection;

        /// <summary>
        /// The getter queries the system on every read instead of caching a value. The setter
        /// applies the change first and then raises the notification, so the binding reads back
        /// whatever state Tools actually left rather than the requested value.
        /// </summary>
        public bool CheckBox_GlobalTimerResolutionRequestsIsChecked
        {
            get { return VerifyGlobalTimerResolutionRequests(); }
            set
            {
                Tools.GlobalTimerResolution(value);
                OnPropertyChanged(nameof(CheckBox_GlobalTimerResolutionRequestsIsChecked));
            }
        }
        /// <summary>
        /// Evaluated once at construction. Build 22000 is the first Windows 11 build, so the
        /// checkbox is usable only on Windows 11 and later.
        /// </summary>
        public bool CheckBox_GlobalTimerResolutionRequestsIsEnabled { get; } =
                                               OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000, 0);

        public Brush WinsxsAnimeBackground
        {
            get => _winsxsAnimeBackground;
            set
            {
                _winsxsAnimeBackground = value;
                OnPropertyChanged(nameof(WinsxsAnimeBackground));
            }
        }
        /// <summary>
        /// Mirror of IsOn for the opposite control. Writing it goes through IsOn so both
        /// notifications fire: IsOff = true sets IsOn to false, SetProperty raises IsOn, and then
        /// IsOff is raised.
        /// </summary>
        public bool IsOff
        {
            get => !_isOn;
            set => IsOn = !value;
        }

        public bool IsOn
        {
            get => _isOn;
            set
            {
                // IsOff is notified only when the value really changed, so repeated writes of the
                // same value raise nothing.
                if (SetProperty(ref _isOn, value, nameof(IsOn)))
                {
                    OnPropertyChanged(nameof(IsOff));
                }
            }
        }

        public ICommand UpdateToggleCommand { get; }
        public ICommand ToggleCommand { get; }
        public ICommand MsiOnCommand { get; private set; }
        public ICommand MsiOffCommand { get; private set; }
        public ICommand TrimCommand { get; private set; }

        public ICommand ManageAppxOpen { get; private set; }

        public ICommand OemOpen { get; private set; }

        public ICommand WuHideOpen { get; private set; }

        public ICommand BtnProcessOpen { get; private set; }

        public ICommand BtnWin11ContextMenuEnable { get; private set; }

        public ICommand BtnWin11ContextMenuDisable { get; private set; }

        public ICommand BcdDefault { get; private set; }

        /// <summary>
        /// The same pairing as IsOff/IsOn, applied to the Windows Update toggle.
        /// </summary>
        public bool UpdateIsOff
        {
            get => !_updateIsOn;
            set => UpdateIsOn = !value;
        }

        public bool UpdateIsOn
        {
            get => _updateIsOn;
            set
            {
                if (SetProperty(ref _updateIsOn, value, nameof(UpdateIsOn)))
                {
                    OnPropertyChanged(nameof(UpdateIsOff));
                }
            }
        }

        public string TrimButton
        {
            get { return _trimButton; }
            set
            {
                SetProperty(ref _trimButton, value, nameof(TrimButton));
            }
        }

        public bool TrimEnable
        {
            get { return _trimEnable; }
            set
            {
                SetProperty(ref _trimEnable, value, nameof(TrimEnable));
            }
        }

        public bool HitUpdateON
        {
            get { return _hitUpdateON; }
            set
            {
                SetProperty(ref _hitUpdateON, value, nameof(HitUpdateON));
            }
        }

        public bool HitUpdateOFF
        {
            get { return _hitUpdateOFF; }
            set
            {
                SetProperty(ref _hitUpdateOFF, value, nameof(HitUpdateOFF));
            }
        }

        public bool UpdateEnabled
        {
            get { return _updateEnabled; }
            set
            {
                SetProperty(ref _updateEnabled, value, nameof(UpdateEnabled));
            }
        }

        public bool UpdateDisabled
        {
            get { return _updateDisabled; }
            set
            {
                SetProperty(ref _updateDisabled, value, nameof(UpdateDisabled));
            }
        }

        public bool MsiEnabled
        {
            get { return _msiEnabled; }
            set
            {
                SetProperty(ref _msiEnabled, value, nameof(MsiEnabled));
            }
        }

        public bool MsiDisabled
        {
            get { return _msiDisabled; }
            set
            {
                SetProperty(ref _msiDisabled, value, nameof(MsiDisabled));
            }
        }

        /// <summary>
        /// The TRIM command takes its drive from the command parameter, not from this property.
        /// </summary>
        public Drives SelectedDrive
        {
            get { return _selectedDrive; }
            set
            {
                SetProperty(ref _selectedDrive, value, nameof(SelectedDrive));
            }
        }

        public string WinsxsResult
        {
            get { return _winsxsResult; }
            set
            {
                SetProperty(ref _winsxsResult, value, nameof(WinsxsResult));
            }
        }

        public int ProgressBarWinsxs
        {
            get { return _progressBarWinsxs; }
            set
            {
                SetProperty(ref _progressBarWinsxs, value, nameof(ProgressBarWinsxs));
            }
        }

        public System.Windows.Visibility NoSsdVisibility
        {
            get { return _noSsdVisibility; }
            set
            {
                SetProperty(ref _noSsdVisibility, value, nameof(NoSsdVisibility));
            }
        }

        public System.Windows.Visibility VisibleProgressWinsxs
        {
            get { return _visibleProgressWinsxs; }
            set
            {
                SetProperty(ref _visibleProgressWinsxs, value, nameof(VisibleProgressWinsxs));
            }
        }

        public System.Windows.Visibility WinsxsVisibleBlock
        {
            get { return _winsxsVisibleBlock; }
            set
            {
                SetProperty(ref _winsxsVisibleBlock, value, nameof(WinsxsVisibleBlock));
            }
        }

        public System.Windows.Visibility WinsxsVisibleBTN
        {
            get { return _winsxsVisibleBTN; }
            set
            {
                SetProperty(ref _winsxsVisibleBTN, value, nameof(WinsxsVisibleBTN));
            }
        }

        public System.Windows.Visibility WinsxsVisibleAnime
        {
            get { return _winsxsVisibleAnime; }
            set
            {
                SetProperty(ref _winsxsVisibleAnime, value, nameof(WinsxsVisibleAnime));
            }
        }

        public string WinsxsName
        {
            get { return _winsxsName; }
            set
            {
                SetProperty(ref _winsxsName, value, nameof(WinsxsName));
            }
        }

        public string ToolTipWin11
        {
            get { return _toolTipWin11; }
            set
            {
                SetProperty(ref _toolTipWin11, value, nameof(ToolTipWin11));
            }
        }

        public string ToolTipGlobalTimer
        {
            get { return _toolTipGlobalTimer; }
            set
            {
                SetProperty(ref _toolTipGlobalTimer, value, nameof(ToolTipGlobalTimer));
            }
        }


        public bool RestoreOnEnable
        {
            get { return _restoreOnEnable; }
            set
            {
                SetProperty(ref _restoreOnEnable, value, nameof(RestoreOnEnable));
            }
        }

        public bool RestoreOffEnable
        {
            get { return _restoreOffEnable; }
            set
            {
                SetProperty(ref _restoreOffEnable, value, nameof(RestoreOffEnable));
            }
        }

        public string RestoreStatus
        {
            get { return _restoreStatus; }
            set
            {
                SetProperty(ref _restoreStatus, value, nameof(RestoreStatus));
            }
        }

        public string RepairResult
        {
            get { return _repairResult; }
            set
            {
                SetProperty(ref _repairResult, value, nameof(RepairResult));
            }
        }

        private void ExecuteBcdDefault()
        {
            Tools.SetBcdDefault();
        }

        public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Tools_Icon3.png";
        public string HeaderText { get; } = "Nav_Tools";

        /// <summary>
        /// Subscribes to tab changes like the other constructor but creates fewer commands; the
        /// commands not assigned here stay null.
        /// </summary>
        public ToolsTabViewModel()
        {
            ManageAppxOpen = new RelayCommand(ExecuteOpenAppx, CanExecuteOpenAppx);
            BtnProcessOpen = new RelayCommand(ExecuteBtnProcessOpen, CanExecuteBtnProcessOpen);
            BtnWin11ContextMenuEnable = new RelayCommand(ExecuteBtnWin11ContextMenuEnable, CanExecuteBtnWin11ContextMenuEnable);
            BtnWin11ContextMenuDisable = new RelayCommand(ExecuteBtnWin11ContextMenuDisable, CanExecuteBtnWin11ContextMenuDisable);
            MsiOnCommand = new RelayCommand(ExecuteMsiOnCommand);
            MsiOffCommand = new RelayCommand(ExecuteMsiOffCommand);
            Messenger.Instance.TabChanged += OnTabChanged;
        }

        /// <summary>
        /// Creates every command. Only the window-opening and Windows 11 commands get CanExecute
        /// checks; the others are always executable.
        /// </summary>
        public ToolsTabViewModel(IWindowService windowService)
        {
            _windowService = windowService;
            ManageAppxOpen = new RelayCommand(ExecuteOpenAppx, CanExecuteOpenAppx);
            OemOpen = new RelayCommand(ExecuteOpenOEM, CanExecuteOpenOEM);
            WuHideOpen = new RelayCommand(ExecuteOpenWuHide, CanExecuteOpenWuHide);
            BtnProcessOpen = new RelayCommand(ExecuteBtnProcessOpen, CanExecuteBtnProcessOpen);
            BtnWin11ContextMenuEnable = new RelayCommand(ExecuteBtnWin11ContextMenuEnable, CanExecuteBtnWin11ContextMenuEnable);
            BtnWin11ContextMenuDisable = new RelayCommand(ExecuteBtnWin11ContextMenuDisable, CanExecuteBtnWin11ContextMenuDisable);
            MsiOnCommand = new RelayCommand(ExecuteMsiOnCommand);
            MsiOffCommand = new RelayCommand(ExecuteMsiOffCommand);
            TrimCommand = new RelayCommand(ExecuteTrimCommand);
            ToggleCommand = new RelayCommand(ExecuteToggle);
            UpdateToggleCommand = new RelayCommand(ExecuteUpdateToggle);
            BcdDefault = new RelayCommand(ExecuteBcdDefault);
            // Set through the properties so that the IsOff and UpdateIsOff notifications fire too;
            // no Tools call is made here.
            IsOn = true;
            UpdateIsOn = true;
            Messenger.Instance.TabChanged += OnTabChanged;
        }

        /// <summary>
        /// The text of the parameter selects the state: exactly "On" means on, and any other value
        /// means off. Tools.AutoReboot runs only when the state differs, so repeating the active
        /// choice does not touch the system. After construction, for example, IsOn is true, so an
        /// "On" press does nothing, while "Off" sets IsOn to false and calls AutoReboot(false).
        /// </summary>
        private void ExecuteToggle(object parameter)
        {
            var status = parameter.ToString() == "On";
            if (IsOn != status)
            {
                IsOn = status;
                Tools.AutoReboot(status);
            }
        }
        /// <summary>
        /// Same rule as ExecuteToggle, for Windows Update: UpdateIsOn changes before
        /// Tools.WindowsUpdate is called, and neither happens when the requested state is already
        /// set. CheckService then reads the service back, so the toggle shows what took effect.
        /// </summary>
        private void ExecuteUpdateToggle(object parameter)
        {
            var status = parameter.ToString() == "On";
            if (UpdateIsOn != status)
            {
                UpdateIsOn = status;
                Tools.WindowsUpdate(status);
                CheckService();
            }
        }

        private async Task ExecuteTrimCommand(object parameter)
        {
            // A null or non-drive parameter, such as when no drive is selected, returns before any
            // state changes.
            if (parameter is not Drives drive) return;
            // TrimEnable and the label stay switched for the whole await and are restored before
            // any message box appears, whatever the result.
            TrimEnable = false;
            TrimButton = "Trim in progress...";
            var result = await Tools.TrimAsync(drive);
            TrimEnable = true;
            TrimButton = "TRIM Selected Drive";
            switch (result)
            {
                case Tools.TrimResult.Success:
                    MessageBox.Show("Drive TRIM request sent !", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                // Filesystems without TRIM support get an informational message rather than an
                // error.
                case Tools.TrimResult.UnsupportedFilesystem:
                    MessageBox.Show("TRIM is only supported on NTFS/ReFS drives." + Environment.NewLine
                                    + "This drive uses a filesystem such as exFAT or FAT, which Windows does not TRIM, so it was skipped.",
                                    "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                // Every other TrimResult value lands here, so any result that is neither Success
                // nor UnsupportedFilesystem is reported as a failure.
                default:
                    MessageBox.Show("The TRIM operation failed. Check the Logs window for details.",
                                    "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        private void ExecuteMsiOnCommand()
        {
            RegTools.ChangeStatusMSI();
        }

        private void ExecuteMsiOffCommand()
        {
            RegTools.ChangeStatusMSI();
        }

        private void ExecuteOpenAppx()
        {
            _windowService.ShowAppxWindow();
        }

        private void ExecuteOpenOEM()
        {
            _windowService.ShowOEMWindow();
        }

        private void ExecuteBtnWin11ContextMenuEnable()
        {
            Tools.Win11Context(true);
        }

        private void ExecuteBtnWin11ContextMenuDisable()
        {
            Tools.Win11Context(false);
        }

        private void ExecuteBtnProcessOpen()
        {
            _windowService.ShowProcessWindow();
        }

        private bool CanExecuteBtnWin11ContextMenuEnable()
        { // only windows 11+
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000, 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same version check as the enable command, so both context-menu buttons are
        /// available or unavailable together.
        /// </summary>
        private bool CanExecuteBtnWin11ContextMenuDisable()
        { // only windows 11+
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000, 0))
            {
                return false;
            }
            return true;
        }


        private bool CanExecuteOpenAppx()
        { // only win 8+
            // Version 6.2 is Windows 8.
            if (!OperatingSystem.IsWindowsVersionAtLeast(6, 2, 0, 0))
            {
                return false;
            }

            // Disabled while any AppX_WindowView is open, so this command can create only one such
            // window at a time.
            return !Application.Current.Windows.OfType<AppX_WindowView>().Any();
        }

        private bool CanExecuteOpenOEM()
        {
            // The same single-window rule for the OEM window, with no version limit.
            return !Application.Current.Windows.OfType<OEMWindowView>().Any();
        }

        private void ExecuteOpenWuHide()
        {
            _windowService.ShowWuHideWindow();
        }

        private bool CanExecuteOpenWuHide()
        {
            // The same single-window rule for the WuHide window.
            return !Application.Current.Windows.OfType<WuHideWindowView>().Any();
        }

        /// <summary>
        /// Requires Windows 11 and is disabled while a TimerResolutionView is open.
        /// </summary>
        private bool CanExecuteBtnProcessOpen()
        {
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000, 0))
            {
                return false;
            }
            return !Application.Current.Windows.OfType<TimerResolutionView>().Any();
        }

        /// <summary>
        /// Static wrapper read by the checkbox getter on every access.
        /// </summary>
        private static bool VerifyGlobalTimerResolutionRequests()
        {
            return Tools.VerifyGlobalTimerResolution();
        }

        /// <summary>
        /// wuauserv is the Windows Update service. A true result shows updates as disabled and any
        /// other result as enabled; the two flags are always set as opposites.
        /// </summary>
        private void CheckService()
        {
            var service = Tools.IsServiceDisabled("wuauserv");
            if (service == true)
            {
                UpdateEnabled = false;
                UpdateDisabled = true;
                UpdateIsOn = false;
            }
            else
            {
                UpdateEnabled = true;
                UpdateDisabled = false;
                UpdateIsOn = true;
            }
        }

        /// <summary>
        /// Messenger passes the view model of the selected tab. Refreshing only when it is this one
        /// keeps the registry and service reads away from other tabs, and it rereads the state each
        /// time the tab is revisited.
        /// </summary>
        private void OnTabChanged(object selectedTab)
        {
            if (selectedTab is ToolsTabViewModel)
            {
                RegTools.IsMSIEnabled(this, false);
                CheckService();
            }
        }
    }
}
