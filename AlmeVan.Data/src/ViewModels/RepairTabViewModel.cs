/*
 * Backs the repair page. One command runs the system repair scan on a worker thread, and two
 * others open the DISM and CBS log folders in Explorer. During a scan the normal button is swapped
 * for a pulsing copy whose background brush is animated, and the progress bar and text are shown.
 * This view model is passed to Tools.RunRepairProcess and Logs.RepairLogs, so the scan and the
 * results log share this instance's state. Each bindable setter raises a change notification
 * unconditionally, even when the value is unchanged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Theming;

namespace AlmeVan.Data.ViewModels
{
    public class RepairTabViewModel : ViewModelBase, IRepairTabViewModel
    {
        #region Properties
        /// <summary>
        /// Static so the instance field initializers below can use it. For example, with the
        /// Windows folder at C:\Windows, the DISM path becomes C:\Windows\Logs\DISM.
        /// </summary>
        private static String _windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        private string _repairName = "";
        private string _repairResult = "";

        private string _dismLogPath = Path.Combine(_windowsDir, "Logs", "DISM");
        private string _cbsLogPath = Path.Combine(_windowsDir, "Logs", "CBS");

        /// <summary>
        /// Builds a new animation on each call, so the theme colors are read every time a scan
        /// starts. The animation swings to the second color and back once a second, with no end,
        /// until OnFixWindows removes it.
        /// </summary>
        private static ColorAnimation PulseAnimation() =>
            new ColorAnimation
            {
                From = Theme.TokenColor("Button.Face.Hover", Color.FromRgb(211, 211, 211)),
                To = Theme.TokenColor("Button.Info.Press", Color.FromRgb(135, 206, 250)),
                RepeatBehavior = RepeatBehavior.Forever,
                AutoReverse = true,
                Duration = new Duration(TimeSpan.FromSeconds(1))
            };

        public string Title { get; } = "Repair";

        public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Repair.png";

        // Localization key
        public string HeaderText { get; } = "Nav_Repair";

        public string Backup { get; set; } = "";

        public Visibility DismVisibility
        {
            // Evaluated on every read and never raises a change notification. The result cannot
            // change while the app runs, so the DISM controls appear only on OS version 6.2 or
            // later.
            get => OperatingSystem.IsWindowsVersionAtLeast(6, 2) ? Visibility.Visible : Visibility.Collapsed;
        }

        public string RepairName
        {
            get => _repairName;
            set
            {
                _repairName = value;
                OnPropertyChanged(nameof(RepairName));
            }
        }

        public string RepairResult
        {
            get => _repairResult;
            set
            {
                _repairResult = value;
                OnPropertyChanged(nameof(RepairResult));
            }
        }

        private int _progressBar = 0;
        public int ProgressBar
        {
            get => _progressBar;
            set
            {
                _progressBar = value;
                OnPropertyChanged(nameof(ProgressBar));
            }
        }
        private Visibility _progressScan;
        public Visibility ProgressScan
        {
            get => _progressScan;
            set
            {
                _progressScan = value;
                OnPropertyChanged(nameof(ProgressScan));
            }
        }
        private Visibility _text_Progress;
        public Visibility Text_Progress
        {
            get => _text_Progress;
            set
            {
                _text_Progress = value;
                OnPropertyChanged(nameof(Text_Progress));
            }
        }
        private Visibility _btn_fixWindows;
        public Visibility Btn_fixWindows
        {
            get => _btn_fixWindows;
            set
            {
                _btn_fixWindows = value;
                OnPropertyChanged(nameof(Btn_fixWindows));
            }
        }
        private Visibility _btn_fixWindowsAnimeVisibility;
        public Visibility Btn_fixWindowsAnimeVisibility
        {
            get => _btn_fixWindowsAnimeVisibility;
            set
            {
                _btn_fixWindowsAnimeVisibility = value;
                OnPropertyChanged(nameof(Btn_fixWindowsAnimeVisibility));
            }
        }
        private Brush _btn_fixWindowsAnimeBackground;
        public Brush Btn_fixWindowsAnimeBackground
        {
            get => _btn_fixWindowsAnimeBackground;
            set
            {
                _btn_fixWindowsAnimeBackground = value;
                OnPropertyChanged(nameof(Btn_fixWindowsAnimeBackground));
            }
        }
        #endregion

        #region Commands
        public ICommand OpenDismLog { get; }
        public ICommand OpenSfcLog { get; }
        public ICommand FixWindows { get; }
        #endregion

        public RepairTabViewModel()
        {
            Messenger.Instance.TabChanged += OnTabChanged;
            OpenDismLog = new RelayCommand(OnOpenDismLog);
            OpenSfcLog = new RelayCommand(OnOpenSfcLog);
            FixWindows = new RelayCommand(OnFixWindows);
            Text_Progress = Visibility.Visible;
            ProgressScan = Visibility.Visible;
            Btn_fixWindows = Visibility.Visible;
            Btn_fixWindowsAnimeVisibility = Visibility.Collapsed;
        }

        private void OnTabChanged(object selectedTab)
        {

        }

        /// <summary>
        /// Runs on the UI thread up to the await, so the button swap and the pulse animation are in
        /// place before the scan begins.
        /// </summary>
        private async Task OnFixWindows()
        {
            ProgressBar = 0;
            ProgressScan = Visibility.Visible;
            Text_Progress = Visibility.Visible;

            Btn_fixWindows = Visibility.Collapsed;
            Btn_fixWindowsAnimeVisibility = Visibility.Visible;
            Btn_fixWindowsAnimeBackground = Theme.TokenBrush("Button.Face.Hover", Colors.LightGray);

            Btn_fixWindowsAnimeBackground.BeginAnimation(SolidColorBrush.ColorProperty, PulseAnimation());

            DateTime dateTime = DateTime.Now;
            // Semicolons replace colons because colons are not allowed in Windows file names. The
            // month is written without a leading zero.
            string dateString = dateTime.ToString("yyyy-dd-M HH;mm;ss");

            // The timestamp is taken when the scan starts, so the file name marks the start time,
            // not the end time.
            string logPath = Path.Combine(AppContext.BaseDirectory, "logs", "AlmeVan Repair Results " + dateString + ".txt");

            // Task.Run keeps the scan off the UI thread so the window stays responsive.
            // RunRepairProcess receives this instance while it runs.
            try
            {
                await Task.Run(() =>
                {
                    Tools.RunRepairProcess(this);
                });
                // Runs back on the UI thread only after the scan task has finished, so the log is
                // written once, after the scan.
                Logs.RepairLogs(logPath, this);
            }
            finally
            {
                Btn_fixWindowsAnimeVisibility = Visibility.Collapsed;
                // Passing null removes the pulse animation from the brush's Color property before the
                // normal button is shown again.
                Btn_fixWindowsAnimeBackground.BeginAnimation(SolidColorBrush.ColorProperty, null);
                Btn_fixWindows = Visibility.Visible;
            }
        }

        private void OnOpenDismLog()
        {
            try
            {
                // Directory.Exists also returns false when the folder cannot be accessed, so that
                // case shows the not-found message too.
                if (Directory.Exists(_dismLogPath))
                {
                    // Passing the folder path to explorer.exe opens it in an Explorer window. A
                    // failure to start the process is caught below and shown in a message box.
                    Process.Start("explorer.exe", _dismLogPath);
                }
                else
                {
                    MessageBox.Show("DISM log folder not found.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        private void OnOpenSfcLog()
        {
            try
            {
                if (Directory.Exists(_cbsLogPath))
                {
                    Process.Start("explorer.exe", _cbsLogPath);
                }
                else
                {
                    MessageBox.Show("CBS log folder (SFC) not found.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
