/*
 * Drives the file-cleaning tab by keeping scan results in FileCleanView and showing them through
 * its default collection view, filtered by type and by a name or path search. The check state of
 * the visible rows drives FixFile, AllCheckFile and the size totals, which CleanupEngineFiles
 * recomputes from this instance. Additions go through FileCleanViewAdd under one static lock that
 * every result collection is synchronized on, so a scan may feed the list from another thread.
 * Edits to custom folders, the cookie whitelist, the Explorer entry and the schedule are written
 * into App.AppData.Options.FileClean and saved at once. Explorer and schedule changes go through
 * RecycleBinMenu and CleaningSchedule, whose null result means success and whose text is otherwise
 * shown in a MessageBox.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels
{
    /// <summary>
    /// There is no separate save step: every setting this class edits lives in
    /// App.AppData.Options.FileClean and is written through ManageOptions.SaveAll(false) right
    /// after the change.
    /// </summary>
    public class FileTabViewModel : ViewModelBase, IFileTabViewModel
    {
        // Shared across every snapshot of FileCleanView: EnableCollectionSynchronization keys
        // the lock by the collection instance, and the list is replaced wholesale by each
        // SearchCommand run (this VM lives for the whole app session, so two overlapping scans
        // would otherwise guard two different lists with two different locks).
        private static readonly object _fileItemsLock = new object();

        private bool _searchBoxEnable;
        private bool _animationStart;
        private bool _allCheckFile;
        private bool _checkName;
        private bool _checkPath;
        private bool _fixFile;
        private string _totalFileSize;
        private string _totalSpace;
        private string _countFile;
        private string _totalCountFile;
        private string _fileSearch;
        private Visibility _countResultFile;
        private Visibility _animationVisible;
        private int _fileResult;
        private int _cbIndex;
        private int _selectedType;
        private double _column1;
        private Brush _issueColorFile;
        private Brush _dotColor;
        private FileTabModel _selectedItem;
        /// <summary>
        /// These two caches start as null and are filled on first read by InstallWritable and
        /// ScheduleEnabled, so the underlying checks run at most once unless the setter replaces
        /// the value.
        /// </summary>
        private bool? _installWritable;
        private bool? _scheduleEnabled;
        private string _selectedCustomFolder;

        /// <summary>
        /// One row of the minimum-age ComboBox, pairing a fixed hour count with a localization key
        /// and its format arguments.
        /// </summary>
        public sealed class MinAgeChoice : INotifyPropertyChanged
        {
            private readonly string _key;
            private readonly object[] _args;
            public MinAgeChoice(int hours, string key, params object[] args)
            {
                // The arguments are kept rather than formatted here, so Label can be rebuilt in
                // whatever language is current when it is read.
                Hours = hours; _key = key; _args = args;
                // The rows are already materialised, so WPF has no reason to re-read the
                // label when the language changes unless it is told so.
                AlmeVan.Data.Localization.Loc.Instance.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == "CurrentLanguage") PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Label)));
                };
            }
            public int Hours { get; }
            /// <summary>
            /// Formatted anew on every read. For example, the 168-hour row calls
            /// Loc.T("File_MinAge_D", 7).
            /// </summary>
            public string Label { get { return Loc.T(_key, _args); } }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        /// <summary>
        /// Builds an empty result set and the filter, creates the commands, and then loads the
        /// cookie rows and reconciles the Explorer entry. Both of those last steps read Options, so
        /// the application settings must already be loaded.
        /// </summary>
        public FileTabViewModel()
        {
            // Initialize OC, Command and Settings
            ComboFileClean = new ObservableCollection<ComboFileCleanItem>();
            CountResultFile = Visibility.Hidden;
            AnimationVisibility = Visibility.Collapsed;
            Column1 = 90.0;
            // -1 leaves the ComboBox with no selected entry until the user picks one.
            CbIndex = -1;
            CheckName = true;
            CheckPath = false;
            FixFile = false;
            AnimationStart = false;
            AllCheckFile = false;
            SearchBoxEnable = false;
            CountFile = "0";
            TotalCountFile = "0";
            TotalSpace = "0 Byte";
            IssueColorFile = Brushes.LightGreen;
            DotColor = new SolidColorBrush(Color.FromArgb(255, 81, 181, 193));
            // Starts with an empty collection so that FileItemsView and SortFile exist before any
            // binding or command touches them.
            CreateCollectionAndFilter();
            SortCommand = new RelayCommand(ExecuteSortCommand);
            DefaultCommand = new RelayCommand(ExecuteDefaultCommand);
            CtxDisableOptionsCommand = new RelayCommand(ExecuteDisableOptions);
            CtxEnableOptionsCommand = new RelayCommand(ExecuteEnableOptions);
            CtxUnselectFoldersCommand = new RelayCommand(ExecuteUnselectFolders);
            CtxSelectFoldersCommand = new RelayCommand(ExecuteSelectFolders);
            CtxOpenLocationCommand = new RelayCommand(ExecuteOpenLocation);
            CheckCommand = new RelayCommand(ExecuteCheckCommand);
            // Select-all is enabled only while the filtered view has at least one row.
            CheckAllCommand = new RelayCommand(ExecuteCheckAllCommand, CanExecuteCheckAllCommand);
            SearchCommand = new RelayCommand(ExecuteSearchCommandAsync);
            FixCommand = new RelayCommand(ExecuteFixCommandAsync);
            AddCustomFolderCommand = new RelayCommand(ExecuteAddCustomFolder);
            RemoveCustomFolderCommand = new RelayCommand(ExecuteRemoveCustomFolder, CanRemoveCustomFolder);
            AddCookieDomainCommand = new RelayCommand(ExecuteAddCookieDomain);
            // The can-execute check reads ScheduleEnabled, so the first evaluation may query Task
            // Scheduler through CleaningSchedule.Exists.
            RunScheduleNowCommand = new RelayCommand(ExecuteRunScheduleNow, () => ScheduleEnabled);
            ScanCookiesCommand = new RelayCommand(ExecuteScanCookies);
            // Called with no scan results while CookieHosts is still empty, so the first rows come
            // from the saved whitelist alone.
            RefreshCookieHosts();
            // Reconcile the shell integration that lives outside the config file: a config that
            // already claims it, or an entry that is registered while the config says otherwise.
            SyncShellMenu();
        }
        /// <summary>
        /// Does nothing when the config does not claim the entry and no entry is registered.
        /// Otherwise it registers the entry again with the current localized verb text. A
        /// registered entry that the config does not claim turns the setting on and saves it. Any
        /// exception is swallowed so that construction of the view model never fails here.
        /// </summary>
        private void SyncShellMenu()
        {
            try
            {
                // At this point either the config claims the entry or an entry is already
                // registered; both cases lead to a fresh Install.
                if (!Options.ShellMenu && !RecycleBinMenu.IsInstalled()) return;
                RecycleBinMenu.Install(Loc.T("File_ShellMenuVerb"));
                // Covers the case of an entry that is registered while the config says it is off.
                // The config is adopted from the registered state rather than the entry being
                // removed.
                if (!Options.ShellMenu)
                {
                    Options.ShellMenu = true;
                    ManageOptions.SaveAll(false);
                }
                OnPropertyChanged(nameof(ShellMenuEnabled));
            }
            catch (Exception) { }
        }
        #region  Properties Files Clean
        public string Title { get; } = "File Cleaning";
        public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Cleaning.png";
        
        public string HeaderText { get; } = "Nav_FileCleaning";
        private ObservableCollection<ComboFileCleanItem> _comboFileClean = new ObservableCollection<ComboFileCleanItem>();
        public BitmapImage ImgSys { get; } = new BitmapImage(new Uri("pack://application:,,,/AlmeVan;component/Ressources/win10.png"));
        public BitmapImage ImgIE { get; } = new BitmapImage(new Uri("pack://application:,,,/AlmeVan;component/Ressources/IE.png"));
        public BitmapImage ImgEdge { get; } = new BitmapImage(new Uri("pack://application:,,,/AlmeVan;component/Ressources/edge.png"));
        public BitmapImage ImgChrome { get; } = new BitmapImage(new Uri("pack://application:,,,/AlmeVan;component/Ressources/chrome.png"));
        public BitmapImage ImgFire { get; } = new BitmapImage(new Uri("pack://application:,,,/AlmeVan;component/Ressources/fire.png"));
        public Brush SearchColor { get; } = new SolidColorBrush(Color.FromArgb(255, 81, 181, 193));
        public Brush FixColor { get; } = Brushes.LightGreen;
        /// <summary>
        /// Fixed set of age filters offered in the ComboBox.
        /// </summary>
        public IReadOnlyList<MinAgeChoice> MinAgeChoices { get; } = new[]
        {
            new MinAgeChoice(0,    "File_MinAge_Off"),
            new MinAgeChoice(1,    "File_MinAge_H", 1),
            new MinAgeChoice(6,    "File_MinAge_H", 6),
            new MinAgeChoice(24,   "File_MinAge_H", 24),
            new MinAgeChoice(168,  "File_MinAge_D", 7),
            new MinAgeChoice(720,  "File_MinAge_D", 30),
        };
        /// <summary>Sites listed for the cookie whitelist, with their keep state.</summary>
        public ObservableCollection<FileTabViewModel.CookieHostItem> CookieHosts { get; } = new ObservableCollection<FileTabViewModel.CookieHostItem>();
        /// <summary>
        /// One row in the cookie whitelist list. Its Keep flag reports every change back to the
        /// owning view model through the callback passed in.
        /// </summary>
        public sealed class CookieHostItem : INotifyPropertyChanged
        {
            private readonly Action<CookieHostItem> _onToggle;
            private bool _keep;
            public CookieHostItem(string host, string label, string detail, bool keep, Action<CookieHostItem> onToggle)
            {
                Host = host; Label = label; Detail = detail; _keep = keep; _onToggle = onToggle;
            }
            public string Host { get; }
            public string Label { get; }
            /// <summary>How many cookies belong to this site, to make the keep/clean choice informed.</summary>
            public string Detail { get; }
            public bool Keep
            {
                get { return _keep; }
                // Only a real change raises the notification and calls the callback. Setting Keep
                // through the constructor never calls the callback, so rebuilding rows never
                // triggers a save.
                set { if (_keep == value) return; _keep = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Keep")); _onToggle?.Invoke(this); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        public bool SearchBoxEnable
        {
            get => _searchBoxEnable;
            set
            {
                _searchBoxEnable = value;
                OnPropertyChanged(nameof(SearchBoxEnable));
            }
        }
        public bool AnimationStart
        {
            get => _animationStart;
            set
            {
                _animationStart = value;
                OnPropertyChanged(nameof(AnimationStart));
            }
        }
        public bool AllCheckFile
        {
            get => _allCheckFile;
            set
            {
                _allCheckFile = value;
                OnPropertyChanged(nameof(AllCheckFile));
            }
        }
        public bool CheckName
        {
            get => _checkName;
            set
            {
                _checkName = value;
                // Switching the match field clears the search text, and that clear also refreshes
                // the filter through the FileSearch setter.
                FileSearch = string.Empty;
                OnPropertyChanged(nameof(CheckName));
            }
        }
        public bool CheckPath
        {
            get => _checkPath;
            set
            {
                _checkPath = value;
                FileSearch = string.Empty;
                OnPropertyChanged(nameof(CheckPath));
            }
        }
        public bool FixFile
        {
            get => _fixFile;
            set
            {
                _fixFile = value;
                OnPropertyChanged(nameof(FixFile));
            }
        }
        public string TotalFileSize
        {
            get => _totalFileSize;
            set
            {
                _totalFileSize = value;
                OnPropertyChanged(nameof(TotalFileSize));
            }
        }
        public string TotalSpace
        {
            get => _totalSpace;
            set
            {
                _totalSpace = value;
                OnPropertyChanged(nameof(TotalSpace));
            }
        }
        public string CountFile
        {
            get => _countFile;
            set
            {
                _countFile = value;
                OnPropertyChanged(nameof(CountFile));
            }
        }
        public string TotalCountFile
        {
            get => _totalCountFile;
            set
            {
                _totalCountFile = value;
                OnPropertyChanged(nameof(TotalCountFile));
            }
        }
        public string FileSearch
        {
            get => _fileSearch;
            set
            {
                _fileSearch = value;
                OnPropertyChanged(nameof(FileSearch));
                // The refresh enumerates the collection, so it takes the same lock that the
                // collection is synchronized on. This keeps it from racing an add made through
                // FileCleanViewAdd.
                lock (_fileItemsLock)
                {
                    FileItemsView?.Refresh();
                }
            }
        }
        public Visibility CountResultFile
        {
            get => _countResultFile;
            set
            {
                _countResultFile = value;
                OnPropertyChanged(nameof(CountResultFile));
            }
        }
        public Visibility AnimationVisibility
        {
            get => _animationVisible;
            set
            {
                _animationVisible = value;
                OnPropertyChanged(nameof(AnimationVisibility));
            }
        }
        public int FileResult
        {
            get => _fileResult;
            set
            {
                _fileResult = value;
                OnPropertyChanged(nameof(FileResult));
                // Re-runs FilterResult over every row; unlike FileSearch, this refresh takes no
                // lock.
                FileItemsView.Refresh();
            }
        }

        public int CbIndex
        {
            get => _cbIndex;
            set
            {
                // Raises a change only when the index really differs.
                if (_cbIndex != value)
                {
                    _cbIndex = value;
                    OnPropertyChanged(nameof(CbIndex));
                }
            }
        }
        public int SelectedType
        {
            get => _selectedType;
            set
            {
                _selectedType = value;
                OnPropertyChanged(nameof(SelectedType));
                // Refreshes the filter first so that the count and SelectionChanged see the rows
                // of the new type only.
                FileItemsView.Refresh();
                CountFile = (FileItemsView as ListCollectionView).Count.ToString();
                SelectionChanged();
            }
        }
        public double Column1
        {
            get => _column1;
            set
            {
                _column1 = value;
                OnPropertyChanged(nameof(Column1));
            }
        }
        public Brush IssueColorFile
        {
            get => _issueColorFile;
            set
            {
                _issueColorFile = value;
                OnPropertyChanged(nameof(IssueColorFile));
            }
        }
        public Brush DotColor
        {
            get => _dotColor;
            set
            {
                _dotColor = value;
                OnPropertyChanged(nameof(DotColor));
            }
        }

        public FileTabModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        /// <summary>
        /// Replaced wholesale by CreateCollectionAndFilter, so any view taken from it goes stale
        /// once a new result set arrives.
        /// </summary>
        public ObservableCollection<FileTabModel> FileCleanView { get; set; }
        /// <summary>
        /// Not cached: every read asks for the default view of the current FileCleanView, which is
        /// a different view after each replacement.
        /// </summary>
        public ICollectionView FileItemsView => CollectionViewSource.GetDefaultView(FileCleanView);
        /// <summary>
        /// Returns the view as a ListCollectionView so CustomSort can be set; the as-cast yields
        /// null for a view of any other kind.
        /// </summary>
        public ListCollectionView SortFile => CollectionViewSource.GetDefaultView(FileItemsView) as ListCollectionView;
        public ObservableCollection<ComboFileCleanItem> ComboFileClean
        {
            get => _comboFileClean;
            set => _comboFileClean = value;
        }
        /// <summary>
        /// Reads and writes the shared application settings object directly, so every change made
        /// through it is visible app-wide before it is saved.
        /// </summary>
        public FileCleanSettings Options
        {
            get => App.AppData.Options.FileClean;
            set
            {
                App.AppData.Options.FileClean = value;
                OnPropertyChanged(nameof(Options));
            }
        }
        #endregion

        /// <summary>
        /// Bound to the text box for a manually typed cookie domain. ExecuteAddCookieDomain reads
        /// it and clears it.
        /// </summary>
        public string NewCookieDomain { get => _newCookieDomain; set { _newCookieDomain = value; OnPropertyChanged(nameof(NewCookieDomain)); } }

        
        // === Shell entry (right-click in Explorer) ===
        /// <summary>
        /// Installs or removes the Explorer entry; the setting only changes once that succeeded.
        /// </summary>
        public bool ShellMenuEnabled
        {
            get { return Options.ShellMenu; }
            set
            {
                // Skips a value equal to the stored one, so re-binding the checkbox never
                // reinstalls or removes the entry.
                if (Options.ShellMenu == value) return;

                // Install and Uninstall return null on success or an error text on failure; either
                // text is shown to the user as it is.
                string failure = value
                    ? RecycleBinMenu.Install(AlmeVan.Data.Localization.Loc.T("File_ShellMenuVerb"))
                    : RecycleBinMenu.Uninstall();

                if (failure != null)
                {
                    MessageBox.Show(Application.Current.MainWindow,
                        AlmeVan.Data.Localization.Loc.T("File_ShellMenuError") + Environment.NewLine + Environment.NewLine + failure,
                        AlmeVan.Data.Localization.Loc.T("File_ShellMenu"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    // On failure the setting stays as it was. Raising the change anyway makes the
                    // bound checkbox read the stored value again and snap back.
                    OnPropertyChanged(nameof(ShellMenuEnabled));
                    return;
                }
                Options.ShellMenu = value;
                ManageOptions.SaveAll(false);
                OnPropertyChanged(nameof(ShellMenuEnabled));
            }
        }

        private bool InstallWritable
        {
            get
            {
                // Asked once and then cached for the lifetime of the view model. The out text from
                // ConfigTrust is discarded.
                if (_installWritable == null)
                {
                    string _;
                    _installWritable = ConfigTrust.IsInstallUserWritable(out _);
                }
                return _installWritable.Value;
            }
        }
        public Visibility ShellMenuRiskVisibility
        {
            // Visible only when ConfigTrust reported that the install location is writable by the
            // user.
            get { return InstallWritable ? Visibility.Visible : Visibility.Collapsed; }
        }
        public Visibility ScheduleRiskVisibility
        {
            // Requires the same writable install condition and an existing schedule.
            // ScheduleEnabled raises a change for this property whenever it changes.
            get { return InstallWritable && ScheduleEnabled ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// Stored with the other settings; an installed entry is registered again with the new choice.
        /// </summary>
        public bool ShellMenuNoUac
        {
            get { return Options.ShellMenuNoUac; }
            set
            {
                // The new choice is saved before the entry is registered again, so the stored
                // setting and the registration agree.
                if (Options.ShellMenuNoUac == value) return;
                Options.ShellMenuNoUac = value;
                ManageOptions.SaveAll(false);
                // Only an entry that is already on is re-registered; with the entry off, the flag
                // is just stored for the next install.
                if (Options.ShellMenu) RecycleBinMenu.Install(AlmeVan.Data.Localization.Loc.T("File_ShellMenuVerb"), value);
                OnPropertyChanged(nameof(ShellMenuNoUac));
            }
        }

        // === Schedule ===
        public ICommand RunScheduleNowCommand { get; }
        private void ExecuteRunScheduleNow()
        {
            // Asks Task Scheduler to start the task right away. A null result shows the started
            // message, anything else shows the warning with that text.
            string failure = CleaningSchedule.RunNow();
            MessageBox.Show(Application.Current.MainWindow,
                failure == null ? AlmeVan.Data.Localization.Loc.T("File_ScheduleRunStarted")
                                : AlmeVan.Data.Localization.Loc.T("File_ScheduleError") + Environment.NewLine + Environment.NewLine + failure,
                AlmeVan.Data.Localization.Loc.T("File_Schedule"), MessageBoxButton.OK,
                failure == null ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }
        /// <summary>Read live off Task Scheduler, not off the settings file.</summary>
        public bool ScheduleEnabled
        {
            // The first read asks Task Scheduler whether the task exists, and later reads reuse
            // that answer.
            get { if (_scheduleEnabled == null) _scheduleEnabled = CleaningSchedule.Exists(); return _scheduleEnabled.Value; }
            set
            {
                // Compares against the getter, so a first write may itself query Task Scheduler
                // before deciding whether anything changed.
                if (ScheduleEnabled == value) return;
                _scheduleEnabled = value;
                OnPropertyChanged(nameof(ScheduleEnabled));
                OnPropertyChanged(nameof(ScheduleTimeEnabled));
                OnPropertyChanged(nameof(ScheduleRiskVisibility));
                // The cache is updated before this call because ApplySchedule reads
                // ScheduleEnabled to choose between creating and deleting the task.
                ApplySchedule();
            }
        }
        public bool ScheduleAtLogon
        {
            // ScheduleAtLogon is the inverse of ScheduleDaily, so the two radio buttons share one
            // stored flag.
            get { return !ScheduleDaily; }
            // Only a true value acts, by switching daily off. Unchecking this radio button is left
            // to the other button turning ScheduleDaily on.
            set { if (value) ScheduleDaily = false; }
        }
        /// <summary>
        /// The time picker is usable only for a daily trigger on a schedule that is enabled.
        /// </summary>
        public bool ScheduleTimeEnabled { get { return ScheduleEnabled && ScheduleDaily; } }
        public bool ScheduleDaily
        {
            get { return Options.ScheduleDaily; }
            set
            {
                if (Options.ScheduleDaily == value) return;
                Options.ScheduleDaily = value;
                OnPropertyChanged(nameof(ScheduleDaily));
                OnPropertyChanged(nameof(ScheduleAtLogon));
                OnPropertyChanged(nameof(ScheduleTimeEnabled));
                ApplySchedule();
            }
        }
        public string ScheduleTime
        {
            get { return Options.ScheduleTime; }
            set
            {
                if (Options.ScheduleTime == value) return;
                Options.ScheduleTime = value;
                OnPropertyChanged(nameof(ScheduleTime));
                ApplySchedule();
            }
        }
        /// <summary>
        /// (Re)creates the task from whatever is currently selected, and removes it once the
        /// whole feature is switched off.
        /// </summary>
        private void ApplySchedule()
        {
            // Builds the trigger from the stored flag, daily at ScheduleTime or at logon, and
            // deletes the task when the feature is off.
            string failure = ScheduleEnabled
                ? CleaningSchedule.Create(Options.ScheduleDaily ? CleaningSchedule.Trigger.Daily : CleaningSchedule.Trigger.AtLogon, Options.ScheduleTime)
                : CleaningSchedule.Delete();

            // Saves before checking the result, so the chosen options are stored even when Task
            // Scheduler rejects them.
            ManageOptions.SaveAll(false);

            if (failure == null) return;

            // A failure is both logged as a file-clean warning and shown to the user.
            NewLogs.AddWarning(LogEntry.ActionType.FileClean, "Scheduled task: " + failure);
            MessageBox.Show(Application.Current.MainWindow,
                AlmeVan.Data.Localization.Loc.T("File_ScheduleError") + Environment.NewLine + Environment.NewLine + failure,
                AlmeVan.Data.Localization.Loc.T("File_Schedule"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // === Cookie whitelist ===
        public ICommand ScanCookiesCommand { get; }
        /// <summary>
        /// Rebuilds the list from the whitelist plus the discovered sites, or plus the rows
        /// already shown when nothing was discovered.
        /// </summary>
        private void RefreshCookieHosts(IEnumerable<CookieWhitelist.HostInfo> discovered = null)
        {
            // The SortedSet with ordinal comparison gives unique entries in ordinal order, and
            // that order becomes the row order.
            var entries = new SortedSet<string>(Options.CookieWhitelist, StringComparer.Ordinal);
            var details = new Dictionary<string, string>(StringComparer.Ordinal);
            var labels = new Dictionary<string, string>(StringComparer.Ordinal);

            // Scan results supply fresh counts and labels. Without them the current rows are
            // reused, so adding a domain by hand keeps the details from the last scan.
            if (discovered != null)
            {
                foreach (CookieWhitelist.HostInfo info in discovered)
                {
                    entries.Add(info.Key);
                    details[info.Key] = FormatCookieDetail(info);
                    labels[info.Key] = info.Label;
                }
            }
            else
            {
                // Reading CookieHosts here has to happen before the Clear below, which empties it.
                foreach (CookieHostItem item in CookieHosts)
                {
                    entries.Add(item.Host);
                    if (!string.IsNullOrEmpty(item.Detail)) details[item.Host] = item.Detail;
                    labels[item.Host] = item.Label;
                }
            }

            // Rows are rebuilt rather than updated, and each new row gets its keep state through
            // the constructor, so no toggle callback fires here.
            CookieHosts.Clear();
            foreach (string entry in entries)
            {
                // A row counts as kept only on an exact ordinal match in the whitelist; discovered
                // sites not listed there start unkept.
                bool kept = Options.CookieWhitelist.Any(w => string.Equals(w, entry, StringComparison.Ordinal));
                string detail;
                details.TryGetValue(entry, out detail);

                string label;
                // Falls back to parsing the entry when no label is known. For example, a parsed
                // pair whose second part is not null shows as "first  —  second", and a null first
                // part shows the raw entry.
                if (!labels.TryGetValue(entry, out label) || string.IsNullOrEmpty(label))
                {
                    var parsed = CookieWhitelist.ParseEntry(entry);
                    label = parsed.Item2 != null ? parsed.Item1 + "  —  " + parsed.Item2 : (parsed.Item1 ?? entry);
                }
                CookieHosts.Add(new CookieHostItem(entry, label, detail, kept, OnCookieHostToggled));
            }
        }
        /// <summary>"×12  ·  site.example" — count plus the cross-site usage when recorded.</summary>
        private static string FormatCookieDetail(CookieWhitelist.HostInfo info)
        {
            // A null host info returns null, which RefreshCookieHosts keeps as a missing detail.
            if (info == null) return null;
            var parts = new List<string>(2);
            // A single cookie adds no count. For example, 12 cookies give "×12", formatted with
            // the current culture.
            if (info.Cookies > 1) parts.Add("×" + info.Cookies.ToString(System.Globalization.CultureInfo.CurrentCulture));
            if (info.PartitionedUnder != null && info.PartitionedUnder.Count > 0)
            {
                string under = string.Join(", ", info.PartitionedUnder.Take(3));
                // Lists at most three partition sites and then a remainder count. For example,
                // five sites a to e give "a, b, c, +2".
                if (info.PartitionedUnder.Count > 3) under += ", +" + (info.PartitionedUnder.Count - 3).ToString(System.Globalization.CultureInfo.CurrentCulture);
                parts.Add("·  " + under);
            }
            // Returns an empty string when there is neither a count above one nor any partition
            // site.
            return parts.Count == 0 ? string.Empty : string.Join("  ", parts);
        }
        private void OnCookieHostToggled(CookieHostItem item)
        {
            // Adds the host only if no exact ordinal match is present, so repeated toggles never
            // create duplicates.
            if (item.Keep)
            {
                if (!Options.CookieWhitelist.Any(w => string.Equals(w, item.Host, StringComparison.Ordinal)))
                    Options.CookieWhitelist.Add(item.Host);
            }
            else
            {
                // Removes the first exact ordinal match. A host stored with different letter case
                // is not matched here.
                var existing = Options.CookieWhitelist.FirstOrDefault(w => string.Equals(w, item.Host, StringComparison.Ordinal));
                if (existing != null) Options.CookieWhitelist.Remove(existing);
            }
            // Every toggle is saved at once.
            ManageOptions.SaveAll(false);
        }
        private void ExecuteScanCookies()
        {
            CookieWhitelist.HostScan scan = CookieWhitelist.ScanHosts();
            // A scan error leaves the current rows untouched and only shows the error text.
            if (scan.Error != null)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    AlmeVan.Data.Localization.Loc.T("File_CookieScanLocked") + Environment.NewLine + Environment.NewLine + scan.Error,
                    AlmeVan.Data.Localization.Loc.T("File_CookieWhitelist"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Rebuilds from the whitelist plus the scanned hosts; kept entries that the scan did
            // not find still get a row.
            RefreshCookieHosts(scan.Entries);
            string message = scan.Entries.Count == 0
                ? AlmeVan.Data.Localization.Loc.T("File_CookieScanEmpty")
                : AlmeVan.Data.Localization.Loc.T("File_CookieScanDone", scan.Entries.Count, scan.Profiles);
            MessageBox.Show(Application.Current.MainWindow, message, AlmeVan.Data.Localization.Loc.T("File_CookieWhitelist"),
                MessageBoxButton.OK, MessageBoxImage.Information);
        }
        public ICommand AddCookieDomainCommand { get; }
        private string _newCookieDomain;
        private void ExecuteAddCookieDomain()
        {
            // Normalize returning null marks input it rejects, and that case shows the
            // invalid-domain warning.
            string normalized = CookieWhitelist.Normalize(NewCookieDomain);
            if (normalized == null)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    AlmeVan.Data.Localization.Loc.T("File_CookieErr_Invalid"),
                    AlmeVan.Data.Localization.Loc.T("File_CookieWhitelist"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Duplicates are matched case-insensitively, unlike the ordinal matching used for
            // toggles. A duplicate just clears the input, without saving or refreshing.
            foreach (string existing in Options.CookieWhitelist)
            {
                if (string.Equals(existing, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    NewCookieDomain = string.Empty;
                    return;
                }
            }
            Options.CookieWhitelist.Add(normalized);
            NewCookieDomain = string.Empty;
            ManageOptions.SaveAll(false);
            // Refreshes with no scan results, which keeps the detail text already shown for other
            // rows.
            RefreshCookieHosts();
        }

        // === Custom cleaning folders ===
        public ICommand AddCustomFolderCommand { get; }
        public ICommand RemoveCustomFolderCommand { get; }
        public string SelectedCustomFolder
        {
            get => _selectedCustomFolder;
            // Re-queries every command's can-execute state, so the remove button follows the list
            // selection.
            set { _selectedCustomFolder = value; OnPropertyChanged(nameof(SelectedCustomFolder)); CommandManager.InvalidateRequerySuggested(); }
        }
        private void ExecuteAddCustomFolder()
        {
            var dlg = new OpenFolderDialog
            {
                Title = AlmeVan.Data.Localization.Loc.T("File_CustomAdd"),
                Multiselect = false
            };
            // A cancelled dialog adds nothing.
            if (dlg.ShowDialog() != true) return;

            string picked = dlg.FolderName;
            // Validate returns null for an accepted folder, or a localization key that is shown
            // together with the picked path.
            string problem = CustomFolderRules.Validate(picked);
            if (problem != null)
            {
                MessageBox.Show(Application.Current.MainWindow,
                    AlmeVan.Data.Localization.Loc.T(problem) + Environment.NewLine + Environment.NewLine + picked,
                    AlmeVan.Data.Localization.Loc.T("File_CustomAdd"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Dedupe by case-insensitive path.
            foreach (var existing in Options.CustomFolders)
                if (string.Equals(existing, picked, StringComparison.OrdinalIgnoreCase)) return;

            // Adding a folder implies the operator wants that folder to be scanned -
            // otherwise the entry sits in the list as dead weight.
            Options.CustomFolders.Add(picked);
            // Turns on the custom-folder cleaning option along with the new folder.
            Options.Custom = true;
            ManageOptions.SaveAll(false);
        }
        private void ExecuteRemoveCustomFolder()
        {
            // Guards against a direct command call; CanRemoveCustomFolder already disables the
            // button with no selection.
            if (SelectedCustomFolder == null) return;
            Options.CustomFolders.Remove(SelectedCustomFolder);
            SelectedCustomFolder = null;
            ManageOptions.SaveAll(false);
        }
        private bool CanRemoveCustomFolder() => SelectedCustomFolder != null;
        public void CreateCollectionAndFilter(ConcurrentBag<FileTabModel> results = null)
        {
            // Copies the bag into a new collection. A ConcurrentBag has no defined enumeration
            // order, so the rows start unordered until a sort is applied.
            FileCleanView = new ObservableCollection<FileTabModel>(results ?? new ConcurrentBag<FileTabModel>());

            // FileCleanView is rebuilt wholesale on each SearchCommand run (the previous
            // collection lingers until its in-flight scan finishes), so the lock instance
            // has to outlive any one collection or a scan still feeding the old list would
            // race the UI's FilterResult/FileItemsView.Refresh over the new one.
            BindingOperations.EnableCollectionSynchronization(FileCleanView, _fileItemsLock);
            // Must follow the replacement: FileItemsView now returns the new collection's default
            // view, which has no filter yet.
            SetFilter();
        }
        private void SetFilter()
        {
            // Evaluated per row whenever the view refreshes; a row that is not a FileTabModel
            // reaches FilterResult as null.
            FileItemsView.Filter = o => FilterResult(o as FileTabModel);
        }

        public ICommand SortCommand { get; private set; }
        public ICommand CtxDisableOptionsCommand { get; private set; }
        public ICommand CtxEnableOptionsCommand { get; private set; }
        public ICommand CtxUnselectFoldersCommand { get; private set; }
        public ICommand CtxSelectFoldersCommand { get; private set; }
        public ICommand CtxOpenLocationCommand { get; private set; }
        public ICommand DefaultCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand CheckAllCommand { get; }
        public ICommand FixCommand { get; private set; }
        public ICommand CheckCommand { get; }

        public void FileCleanViewAdd(FileTabModel item)
        {
            // Same lock that the collection is synchronized on, so an add from a scan thread
            // cannot overlap a view refresh.
            lock (_fileItemsLock) FileCleanView.Add(item);
        }

        private void ExecuteSortCommand()
        {
            // Flips the static direction flag read by CustomSorter. Assigning a new sorter
            // instance in either branch makes the view sort again.
            if (!CustomSorter.Sort)
            {
                CustomSorter.Sort = true;
                SortFile.CustomSort = new CustomSorter();
            }
            else
            {
                CustomSorter.Sort = false;
                SortFile.CustomSort = new CustomSorter();
            }
        }
        private void ExecuteDefaultCommand()
        {
            // These three commands only rewrite the option flags; they do not rescan or save here.
            Options.SetDefault();
        }
        private void ExecuteDisableOptions()
        {
            Options.SetAllToFalse();
        }
        private void ExecuteEnableOptions()
        {
            Options.SetAllToTrue();
        }
        private void ExecuteUnselectFolders()
        {
            // Needs a right-clicked row. Its path is the one the loop compares against.
            if (SelectedItem == null) return;
            string value = SelectedItem.Path;
            bool check = false;

            foreach (FileTabModel item in FileItemsView)
            {
                if (item.Path.Contains(value))
                {
                    item.Check = false;
                    item.Check = false; //certain redundancy to call OnProperty Changed twice
                }
                if (AllCheckFile) AllCheckFile = false;
                if (item.Check && !check) check = true; 
            }
            // FixFile is cleared when no row in the view was left checked, and the size totals are
            // then recomputed through AjustSize.
            if (!check) FixFile = false;
            CleanupEngineFiles.AjustSize(this);
        }
        private void ExecuteSelectFolders()
        {
            if (SelectedItem == null) return;
            string value = SelectedItem.Path;
            bool check = false;

            foreach (FileTabModel item in FileItemsView)
            {
                // Protected entries stay cleanable by hand on purpose, but neither
                // "select all" shortcut may turn them on without that click.
                if (item.CookieProtected) continue;

                if (item.Path.Contains(value))
                {
                    item.Check = true;
                    item.Check = true; //certain redundancy to call OnProperty Changed twice
                }
                if (!FixFile) FixFile = true;
                if (!item.Check && !check) check = true;
            }
            // Sets AllCheckFile only when the loop met no unchecked row.
            if (!check) AllCheckFile = true;
            // Recomputes the totals for the new check state, as the unselect command does.
            CleanupEngineFiles.AjustSize(this);
        }
        /// <summary>
        /// Opens the location of the entry the user right-clicked, in the file manager.
        /// </summary>
        private void ExecuteOpenLocation()
        {
            if (SelectedItem == null) return;

            string arguments = BuildExplorerArguments(SelectedItem);
            if (arguments == null) return;

            try
            {
                // Launch failures are swallowed, so the command simply does nothing if Explorer
                // cannot be started.
                Process.Start(new ProcessStartInfo { FileName = "explorer.exe", Arguments = arguments, UseShellExecute = true });
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Arguments for explorer.exe, or null when there is nothing to open:
        /// - Recycle bin entries map to the shell bin folder itself.
        /// - An existing file, or the path joined with the entry name, is revealed with
        ///   its folder opened and the item selected (/select,&lt;path&gt;).
        /// - Otherwise the folder itself is opened when it exists.
        /// </summary>
        private static string BuildExplorerArguments(FileTabModel item)
        {
            // Type 17 rows, commented below as the recycle bin, open the shell bin folder
            // regardless of their path.
            if (item == null) return null;

            // Recycle bin.
            if (item.Type == 17) return "shell:RecycleBinFolder";

            string basePath = item.Path ?? string.Empty;
            string target = null;

            // The row's path is tried first as a file, and then as a folder joined with the entry
            // name.
            if (File.Exists(basePath))
            {
                target = basePath;                       // the row IS the file under scan
            }
            else
            {
                // Joins by plain concatenation, so it relies on Path ending with a separator. For
                // example, Path "C:\Temp\" and Name "a.log" give "C:\Temp\a.log".
                string joined = basePath + item.Name;
                if (File.Exists(joined) || Directory.Exists(joined)) target = joined;
            }

            // A trailing separator is trimmed before quoting, so a folder target is selected in
            // its parent rather than opened.
            if (target != null) return "/select,\"" + target.TrimEnd(Path.DirectorySeparatorChar) + "\"";

            // Last resort: contributing folder alone.
            string folder = basePath.TrimEnd(Path.DirectorySeparatorChar);
            // Returns null when even the folder is gone, and ExecuteOpenLocation then does
            // nothing.
            return Directory.Exists(folder) ? "\"" + folder + "\"" : null;
        }
        private void SelectionChanged()
        {
            SortFile.CustomSort = null; // to prevent having an error (FilterResult executed per row)
            CleanupEngineFiles.UpdateSize(this);

            // An empty view leaves both flags as they were.
            if ((FileItemsView as ListCollectionView).Count == 0) return;

            bool all = true;
            bool fix = true;

            // Stops at the first checked row, which sets FixFile, and the first unchecked row,
            // which clears AllCheckFile. For example, rows [checked, unchecked] set both flags and
            // break on the second row.
            foreach (FileTabModel item in FileItemsView)
            {
                if (item.Check) if (fix) { fix = false; FixFile = true; }
                if (!item.Check) if (all) { all = false; AllCheckFile = false; }
                if (!all && !fix) break;
            }
            // A flag still true after the loop means the view had no unchecked row, or no checked
            // row for fix.
            if (all) AllCheckFile = true;
            if (fix) FixFile = false;
        }
        private void ExecuteCheckCommand(object value)
        {
            // The size totals are updated before the flags, and both return paths below skip the
            // remaining flag work.
            CleanupEngineFiles.UpdateSize(this);

            // The parameter is the clicked row's new check state and must be a boxed bool, or the
            // cast throws.
            if ((bool)value)
            {
                FixFile = true;
                foreach (FileTabModel item in FileItemsView)
                {
                    if (!item.Check) return;
                }
                AllCheckFile = true;
            }
            // On uncheck, select-all is cleared at once, and FixFile is cleared only when no
            // visible row is still checked.
            if (!(bool)value)
            {
                AllCheckFile = false;
                foreach (FileTabModel item in FileItemsView)
                {
                    if (item.Check) return;
                }
                FixFile = false;
            } 
        }
        private void ExecuteCheckAllCommand(object value)
        {
            foreach (FileTabModel item in FileItemsView)
            {
                // Only checking skips cookie-protected rows; unchecking clears them as well.
                if ((bool)value && item.CookieProtected) continue;
                // Writes only rows whose state differs, which avoids a change notification for
                // rows that are already right.
                if (item.Check != (bool)value) item.Check = (bool)value;
            }
            // FixFile follows the requested state directly, without counting the rows.
            FixFile = (bool)value;
            CleanupEngineFiles.UpdateSize(this);
        }
        private bool CanExecuteCheckAllCommand(object value)
        {
            // Counts rows after filtering, so a search that hides every row also disables
            // select-all.
            return (FileItemsView as ListCollectionView).Count != 0;
        }
        private async Task ExecuteSearchCommandAsync()
        {
            // The search box is locked and its text cleared during the scan, so the new results
            // are not hidden by an old filter.
            SearchBoxEnable = false;
            FileSearch = string.Empty;

            await CleanupEngineFiles.ScanFileAsync(this);

            // Unlocked only after the scan task completes.
            SearchBoxEnable = true;
        }
        private async Task ExecuteFixCommandAsync()
        {
            SearchBoxEnable = false;

            // FixFile is reset after deletion so the fix action stays off until rows are checked
            // again.
            await CleanupEngineFiles.DeleteFiles(this);

            FixFile = false;
            SearchBoxEnable = true;
        }
        private bool FilterResult(FileTabModel item)
        { 
            // Type 0 accepts every type. With no search text set (null), every row of the chosen
            // type passes.
            if (SelectedType == 0 && FileSearch == null) return true;
            if (SelectedType == 0 && CheckName) if (item.Name.IndexOf(FileSearch, StringComparison.OrdinalIgnoreCase) != -1) { return true; };
            if (SelectedType == 0 && CheckPath) if (item.Path.IndexOf(FileSearch, StringComparison.OrdinalIgnoreCase) != -1) { return true; };

            // Otherwise a row must match the selected type, and the search text must occur
            // case-insensitively in Name when CheckName is set or in Path when CheckPath is set.
            // For example, type 0, CheckName and the text "log" let "Setup.LOG" through.
            if (SelectedType == item.Type && FileSearch == null) return true;
            if (SelectedType == item.Type && CheckName) if (item.Name.IndexOf(FileSearch, StringComparison.OrdinalIgnoreCase) != -1) { return true; };
            if (SelectedType == item.Type && CheckPath) if (item.Path.IndexOf(FileSearch, StringComparison.OrdinalIgnoreCase) != -1) { return true; };

            // Rows of another type, or rows with no match in the chosen field, are hidden.
            return false;
        }
    }
}
