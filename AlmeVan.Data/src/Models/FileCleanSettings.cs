/*
 * Stores the cleaning options: one flag per cleanup category, history and cookie switches for each
 * browser, custom folders, a minimum file age, a daily schedule and shell menu options. Every
 * setter raises PropertyChanged without comparing values, so a bulk method notifies each flag even
 * when it already held that value. The three bulk methods touch only the sixteen category flags.
 * Custom, MinAgeHours, the schedule, the shell menu flags and both collections keep their values.
 */
using System.Collections.ObjectModel;
using AlmeVan.Data.ViewModels;

namespace AlmeVan.Data.Models
{
    public class FileCleanSettings : ViewModelBase
    {
        /// <summary>
        /// The field initializers define the category defaults. The Windows temp, update and dump
        /// categories, user temp and crash files, all four browsers and Firefox cookies start
        /// enabled. WinESD, the recycle bin and every browser history flag start disabled.
        /// </summary>
        private bool _winTemp = true, _winUpdate = true, _winDump = true, _winESD = false;
        private bool _userTemp = true, _userCrash = true, _recycleBin = false;
        private bool _iExplorer = true, _iExplorerHisto = false;
        private bool _edge = true, _edgeHisto = false;
        private bool _chrome = true, _chromeHisto = false;
        private bool _firefox = true, _firefoxHisto = false, _firefoxCookies = true;
        /// <summary>
        /// Custom, scheduling and the shell menu options start off, except ScheduleNotify, which
        /// starts on; MinAgeHours starts at 0.
        /// </summary>
        private bool _custom = false;
        /// <summary>
        /// Any int is stored, including negative values; nothing here limits the range.
        /// </summary>
        private int _minAgeHours;
        private bool _scheduleDaily = false;
        /// <summary>
        /// Kept as text; nothing in this class parses or checks the time, so any string is
        /// accepted.
        /// </summary>
        private string _scheduleTime = "12:00";
        private bool _scheduleNotify = true;
        private bool _shellMenu = false;
        private bool _shellMenuNoUac = false;

        /// <summary>
        /// ShellMenu and ShellMenuNoUac are independent flags; this class does not require one to
        /// be set for the other.
        /// </summary>
        public bool ShellMenuNoUac
        {
            get => _shellMenuNoUac;
            set { _shellMenuNoUac = value; OnPropertyChanged(nameof(ShellMenuNoUac)); }
        }

        public bool ShellMenu
        {
            get => _shellMenu;
            set { _shellMenu = value; OnPropertyChanged(nameof(ShellMenu)); }
        }

        public bool RecycleBin
        {
            get => _recycleBin;
            set { _recycleBin = value; OnPropertyChanged(nameof(RecycleBin)); }
        }

        public bool ScheduleNotify
        {
            get => _scheduleNotify;
            set { _scheduleNotify = value; OnPropertyChanged(nameof(ScheduleNotify)); }
        }
        public bool ScheduleDaily
        {
            get => _scheduleDaily;
            set { _scheduleDaily = value; OnPropertyChanged(nameof(ScheduleDaily)); }
        }
        public string ScheduleTime
        {
            get => _scheduleTime;
            set { _scheduleTime = value; OnPropertyChanged(nameof(ScheduleTime)); }
        }

        public bool Custom
        {
            get => _custom;
            set { _custom = value; OnPropertyChanged(nameof(Custom)); }
        }
        public int MinAgeHours
        {
            get => _minAgeHours;
            set { _minAgeHours = value; OnPropertyChanged(nameof(MinAgeHours)); }
        }

        public bool WinTemp
        {
            get => _winTemp;
            set { _winTemp = value; OnPropertyChanged(nameof(WinTemp)); }
        }

        public bool WinUpdate
        {
            get => _winUpdate;
            set { _winUpdate = value; OnPropertyChanged(nameof(WinUpdate)); }
        }

        public bool WinDump
        {
            get => _winDump;
            set { _winDump = value; OnPropertyChanged(nameof(WinDump)); }
        }

        public bool WinESD
        {
            get => _winESD;
            set { _winESD = value; OnPropertyChanged(nameof(WinESD)); }
        }

        public bool UserTemp
        {
            get => _userTemp;
            set { _userTemp = value; OnPropertyChanged(nameof(UserTemp)); }
        }

        public bool UserCrash
        {
            get => _userCrash;
            set { _userCrash = value; OnPropertyChanged(nameof(UserCrash)); }
        }

        public bool IExplorer
        {
            get => _iExplorer;
            set { _iExplorer = value; OnPropertyChanged(nameof(IExplorer)); }
        }

        public bool IExplorerHisto
        {
            get => _iExplorerHisto;
            set { _iExplorerHisto = value; OnPropertyChanged(nameof(IExplorerHisto)); }
        }

        public bool Edge
        {
            get => _edge;
            set { _edge = value; OnPropertyChanged(nameof(Edge)); }
        }

        public bool EdgeHisto
        {
            get => _edgeHisto;
            set { _edgeHisto = value; OnPropertyChanged(nameof(EdgeHisto)); }
        }

        public bool Chrome
        {
            get => _chrome;
            set { _chrome = value; OnPropertyChanged(nameof(Chrome)); }
        }

        public bool ChromeHisto
        {
            get => _chromeHisto;
            set { _chromeHisto = value; OnPropertyChanged(nameof(ChromeHisto)); }
        }

        public bool Firefox
        {
            get => _firefox;
            set { _firefox = value; OnPropertyChanged(nameof(Firefox)); }
        }

        public bool FirefoxHisto
        {
            get => _firefoxHisto;
            set { _firefoxHisto = value; OnPropertyChanged(nameof(FirefoxHisto)); }
        }

        public bool FirefoxCookies
        {
            get => _firefoxCookies;
            set { _firefoxCookies = value; OnPropertyChanged(nameof(FirefoxCookies)); }
        }

        // Custom cleaning
        public ObservableCollection<string> CustomFolders { get; set; } = new ObservableCollection<string>();

        /// <summary>Firefox cookies the scan never selects nor deletes.</summary>
        public ObservableCollection<string> CookieWhitelist { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Turns every category flag on, including WinESD, the recycle bin and all history options
        /// that are off by default.
        /// </summary>
        public void SetAllToTrue()
        {
            // A chained assignment passes the same true value to each setter from right to left,
            // so each property raises its own notification.
            WinTemp = WinUpdate = WinDump = WinESD = true;
            UserTemp = UserCrash = true;
            IExplorer = IExplorerHisto = true;
            Edge = EdgeHisto = true;
            Chrome = ChromeHisto = true;
            Firefox = FirefoxHisto = FirefoxCookies = true;
            RecycleBin = true;
        }

        /// <summary>
        /// Mirrors SetAllToTrue: the same sixteen flags, all set to false.
        /// </summary>
        public void SetAllToFalse()
        {
            WinTemp = WinUpdate = WinDump = WinESD = false;
            UserTemp = UserCrash = false;
            IExplorer = IExplorerHisto = false;
            Edge = EdgeHisto = false;
            Chrome = ChromeHisto = false;
            Firefox = FirefoxHisto = FirefoxCookies = false;
            RecycleBin = false;
        }

        /// <summary>
        /// Restores exactly the category values set by the field initializers.
        /// </summary>
        public void SetDefault()
        {
            WinTemp = WinUpdate = WinDump = true;
            WinESD = false;
            UserTemp = UserCrash = true;
            IExplorer = Edge = Chrome = Firefox = true;
            IExplorerHisto = EdgeHisto = ChromeHisto = FirefoxHisto = false;
            FirefoxCookies = true;
            RecycleBin = false;
        }
    }
}
