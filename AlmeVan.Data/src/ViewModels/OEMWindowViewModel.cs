/*
 * Lists the third-party driver packages, the oem*.inf files in the Windows INF folder, and lets
 * the user sort and remove them. OemInfLoader scans that folder and tests each line of every file
 * against regexes for class, provider, catalog, driver date and version, and source disk files,
 * and resolves %key% providers from the [Strings] section. The Refresh command runs the loader on
 * a worker thread and fills Items, which collection synchronization allows, adding each package's
 * driver store location from SetupAPI. Removal asks for confirmation, calls SetupAPI.RemoveDevice
 * with the Force flag and reloads. Sorting keeps one SortDescription on ItemsView and toggles its
 * direction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using AlmeVan.Data.Win32;


namespace AlmeVan.Data.ViewModels
{
    public class OEMWindowViewModel : ViewModelBase, IOEMWindowViewModel
    {
        /// <summary>
        /// Stateless parser: all members are static, and each file is read whole and parsed
        /// independently.
        /// </summary>
        public class OemInfLoader
        {
            /// <summary>
            /// Accepts a quoted or unquoted value and allows a trailing ; comment; group 1 keeps
            /// the quotes, for example Class = "Net" ; x gives "Net" and later Net. Because "="
            /// must follow "Class" with only whitespace between, ClassGuid lines do not match.
            /// </summary>
            private static readonly string InfClassPattern = @"^\s*Class\s*=\s*(\""(.*?)\""\s*|([^;]+))\s*(?:;.*)?$";
            /// <summary>
            /// Captures everything after '=' up to the end of the line.
            /// </summary>
            private static readonly string InfProviderPattern = @"^\s*Provider\s*=\s*(.*)$";
            private static readonly string InfCatalogPattern = @"^\s*CatalogFile\s*=\s*(.*)$";
            /// <summary>
            /// Matches only a date with a two-digit month and day and a four-digit year, followed
            /// by a comma and a version containing no whitespace at the end of the line.
            /// </summary>
            private static readonly string InfDriverVerPattern = @"^\s*DriverVer\s*=\s*(\d{2}/\d{2}/\d{4})\s*,\s*(\S+)$";
            private static readonly string InfSourceDisksFilesPattern = @"^\s*\[SourceDisksFiles(\.[^\]]*)?\]\s*$";
            /// <summary>
            /// Searches only the top level of the INF folder; files whose parsing failed come back
            /// as null and are left out.
            /// </summary>
            public static List<OemWindowModel> GetOemInfDetailsFromDirectory()
            {
                string windowsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "INF");
                List<OemWindowModel> oemInfDetailsList = [];
                string[] infFiles = Directory.GetFiles(windowsDirectory, "oem*.inf");
                foreach (var file in infFiles)
                {
                    OemWindowModel? oemInfDetails = GetOemInfDetailsFromFile(file);
                    if (oemInfDetails != null)
                        oemInfDetailsList.Add(oemInfDetails);
                }
                return oemInfDetailsList;
            }
            /// <summary>
            /// Every line is tested against all five patterns; only [SourceDisksFiles] sections are
            /// tracked, so for each other field the last matching line in the file wins; fields
            /// with no match keep their defaults.
            /// </summary>
            public static OemWindowModel? GetOemInfDetailsFromFile(string infFileName)
            {
                try
                {
                    OemWindowModel oemInfDetails = new() { FileName = infFileName };
                    string[] lines = File.ReadAllLines(infFileName);
                    // Built lazily on the first %key% provider and reused for any later provider
                    // lines in the same file.
                    Dictionary<string, string> stringsSection = null;
                    List<string> sourceDisksFiles = [];
                    bool inSourceDisksFiles = false;
                    foreach (var lineRaw in lines)
                    {
                        var line = lineRaw.Trim();
                        Match classMatch = Regex.Match(line, InfClassPattern, RegexOptions.IgnoreCase);
                        Match providerMatch = Regex.Match(line, InfProviderPattern, RegexOptions.IgnoreCase);
                        Match catalogMatch = Regex.Match(line, InfCatalogPattern, RegexOptions.IgnoreCase);
                        Match driverVerMatch = Regex.Match(line, InfDriverVerPattern, RegexOptions.IgnoreCase);
                        Match sourceDisksMatch = Regex.Match(line, InfSourceDisksFilesPattern, RegexOptions.IgnoreCase);
                        if (classMatch.Success)
                        {
                            // Group 1 still contains the quotes in the quoted form, so they are
                            // removed here.
                            oemInfDetails.Class = classMatch.Groups[1].Value.Trim();
                            if (oemInfDetails.Class.StartsWith('"') && oemInfDetails.Class.EndsWith('"'))
                                oemInfDetails.Class = oemInfDetails.Class.Trim('"');
                        }
                        if (providerMatch.Success)
                        {
                            string providerValue = providerMatch.Groups[1].Value.Trim();
                            if (providerValue.StartsWith('"') && providerValue.EndsWith('"'))
                                providerValue = providerValue.Trim('"');
                            // A %key% value is looked up in [Strings]; if the key is missing, the
                            // %key% text itself is kept.
                            if (providerValue.StartsWith('%') && providerValue.EndsWith('%'))
                            {
                                stringsSection ??= ParseStringsSection(lines);
                                oemInfDetails.Provider = ResolveProvider(providerValue, stringsSection);
                            }
                            else
                                oemInfDetails.Provider = providerValue;
                        }
                        if (catalogMatch.Success)
                            oemInfDetails.Catalog = catalogMatch.Groups[1].Value.Trim();
                        if (driverVerMatch.Success)
                        {
                            string driverDateRaw = driverVerMatch.Groups[1].Value.Trim();
                            string driverVerRaw = driverVerMatch.Groups[2].Value.Trim();
                            if (driverDateRaw.StartsWith('"') && driverDateRaw.EndsWith('"'))
                                driverDateRaw = driverDateRaw.Trim('"');
                            if (driverVerRaw.StartsWith('"') && driverVerRaw.EndsWith('"'))
                                driverVerRaw = driverVerRaw.Trim('"');
                            oemInfDetails.DriverDate = driverDateRaw;
                            oemInfDetails.DriverVer = driverVerRaw;
                        }
                        // Each entry line of a [SourceDisksFiles] section contributes the file
                        // name before its '='.
                        if (sourceDisksMatch.Success)
                            inSourceDisksFiles = true;
                        else if (line.StartsWith('['))
                            inSourceDisksFiles = false;
                        else if (inSourceDisksFiles && line.Length > 0 && !line.StartsWith(';'))
                            sourceDisksFiles.Add(line.Split('=')[0].Trim());
                    }
                    if (sourceDisksFiles.Count > 0)
                        oemInfDetails.SourceDisksFiles = [.. sourceDisksFiles];
                    return oemInfDetails;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error processing INF file {infFileName}: {ex.Message}");
                    return null;
                }
            }
            /// <summary>
            /// Keys are compared without regard to case, a later duplicate key overwrites an
            /// earlier one, and only a header equal to [Strings], ignoring case, starts collecting.
            /// </summary>
            private static Dictionary<string, string> ParseStringsSection(string[] lines)
            {
                var strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                bool inStringsSection = false;
                foreach (var lineRaw in lines)
                {
                    var line = lineRaw.Trim();

                    if (string.IsNullOrEmpty(line) || line.StartsWith(";", StringComparison.OrdinalIgnoreCase))
                        continue; // skip empty or comment lines

                    if (line.Equals("[Strings]", StringComparison.OrdinalIgnoreCase))
                    {
                        inStringsSection = true;
                        continue;
                    }

                    // If next section, stop
                    if (inStringsSection && line.StartsWith("[") && line.EndsWith("]"))
                    {
                        inStringsSection = false;
                    }

                    if (inStringsSection)
                    {
                        // Key = "Value" or Key = Value
                        var match = Regex.Match(line, @"^(?<key>[^=]+)\s*=\s*""?(?<value>[^""]*)""?\s*(;.*)?$");
                        if (match.Success)
                        {
                            string key = match.Groups["key"].Value.Trim();
                            string value = match.Groups["value"].Value.Trim();
                            strings[key] = value;
                        }
                    }
                }
                return strings;
            }
            /// <summary>
            /// Strips the percent signs and looks the key up; on a miss, or if the value is not
            /// wrapped in percent signs, the input is returned unchanged.
            /// </summary>
            private static string ResolveProvider(string value, Dictionary<string, string> stringsSection)
            {
                if (value.StartsWith("%") && value.EndsWith("%"))
                {
                    string key = value.Trim('%');
                    if (stringsSection.TryGetValue(key, out string resolved))
                        return resolved;
                }
                return value;
            }
        }
        /// <summary>
        /// Passed to SetupAPI.RemoveDevice on removal.
        /// </summary>
        public bool Force { get; set; } = false;
        public ICollectionView ItemsView
        {
            get => _itemsView;
            set { _itemsView = value; OnPropertyChanged(nameof(ItemsView)); }
        }
        public Visibility AnimationVisibility
        {
            get => _animationVisibility;
            set { _animationVisibility = value; OnPropertyChanged(nameof(AnimationVisibility)); }
        }
        public bool AnimationStart
        {
            get => _animationStart;
            set { _animationStart = value; OnPropertyChanged(nameof(AnimationStart)); }
        }
        /// <summary>
        /// Holds the loaded packages; sorting is applied to ItemsView, the default view over this
        /// collection, and never reorders the collection itself.
        /// </summary>
        public ObservableCollection<OemWindowModel> Items { get; }
        private readonly IWindowService _windowService;
        private ICollectionView _itemsView;
        private OemWindowModel? _selectedItem;
        private Visibility _animationVisibility = Visibility.Hidden;
        private bool _isRemoveAppxEnabled;
        private bool _sortAscending = true;
        private bool _loading;
        private bool _animationStart;
        private readonly object _itemsLock = new();
        /// <summary>
        /// Collection synchronization is enabled before Refresh runs, because the load adds to
        /// Items from a thread-pool thread; the AppClosing subscription closes this window together
        /// with the app.
        /// </summary>
        public OEMWindowViewModel(IWindowService windowService)
        {
            Messenger.Instance.AppClosing += OnCloseWindow;
            _windowService = windowService;
            Items = [];
            ItemsView = CollectionViewSource.GetDefaultView(Items);
            RemoveOemCommand = new RelayCommand(ExecuteRemoveOem, CanExecuteRemoveOem);
            CloseWindowCommand = new RelayCommand(OnCloseWindow);
            SortCommand = new RelayCommand(ExecuteSortByName);
            Refresh = new RelayCommand(LoadOemsAsync, CanLoadOems);
            BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);
            // Loading starts as soon as the view model is constructed.
            Refresh.Execute(null);
        }

        public ICommand Refresh { get; }
        public ICommand DragMoveCommand { get; }
        public ICommand SortCommand { get; }
        public ICommand CloseWindowCommand { get; }
        public ICommand RemoveOemCommand { get; }
        /// <summary>
        /// Setting the item also updates IsRemoveAppxEnabled, so any non-null selection enables
        /// removal.
        /// </summary>
        public OemWindowModel? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    IsRemoveAppxEnabled = _selectedItem != null;
                }
            }
        }
        public bool IsRemoveAppxEnabled
        {
            get => _isRemoveAppxEnabled;
            set
            {
                if (_isRemoveAppxEnabled != value)
                {
                    _isRemoveAppxEnabled = value;
                    OnPropertyChanged(nameof(IsRemoveAppxEnabled));
                }
            }
        }
        /// <summary>
        /// Reports false while a load is running.
        /// </summary>
        private bool CanLoadOems() => !_loading;
        /// <summary>
        /// Detaches first, so a later AppClosing does not try to close this window a second time.
        /// </summary>
        private void OnCloseWindow()
        {
            Messenger.Instance.AppClosing -= OnCloseWindow;
            _windowService.CloseWindow(this);
        }
        /// <summary>
        /// Items is cleared on the calling thread before the worker thread refills it; the flags
        /// and the animation mark the load for its whole duration.
        /// </summary>
        private async Task LoadOemsAsync()
        {
            _loading = true;
            AnimationVisibility = Visibility.Visible;
            AnimationStart = true;
            if (Items.Count > 0)
                Items.Clear();
            await Task.Run(() =>
            {
                foreach (var item in OemInfLoader.GetOemInfDetailsFromDirectory())
                {
                    // Entries without a file name are skipped.
                    if (item == null || string.IsNullOrWhiteSpace(item.FileName)) continue;
                    try
                    {
                        var model = new OemWindowModel
                        {
                            FileName = item.FileName,
                            StoreLocation = SetupAPI.GetDriverStoreLocation(item.FileName),
                            Class = item.Class,
                            Provider = item.Provider,
                            Catalog = item.Catalog,
                            DriverVer = item.DriverVer,
                            DriverDate = item.DriverDate,
                            SourceDisksFiles = item.SourceDisksFiles
                        };
                        lock (_itemsLock)
                            Items.Add(model);
                    }
                    catch (COMException)
                    { }
                    catch(Exception ex)
                    { NewLogs.AddCritical(LogEntry.ActionType.Tools, ex.StackTrace); }
                }
            });
            _loading = false;
            AnimationVisibility = Visibility.Hidden;
            AnimationStart = false;
        }
        /// <summary>
        /// The main tabs stay disabled during the confirmation prompt and the removal; afterwards
        /// they are re-enabled and the list reloads whatever the outcome.
        /// </summary>
        private void ExecuteRemoveOem()
        {
            Messenger.Instance.EnableMainTabs(false);
            if (SelectedItem != null)
            {
                if (MessageBox.Show($"This will Remove the selected driver.{Environment.NewLine}Remove '{SelectedItem.FileName}' ?", "Driver Store Explorer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try { RemoveDevice(SelectedItem, Force); }
                    catch (Exception ex) { NewLogs.AddWarning(LogEntry.ActionType.Tools, ex.Message); }
                }
            }
            Messenger.Instance.EnableMainTabs(true);
            Refresh.Execute(null);
        }
        /// <summary>
        /// On success, the package is removed locally and the selection is cleared, which also
        /// disables the remove button; on failure, only a message is shown.
        /// </summary>
        private void RemoveDevice(OemWindowModel selectedItem, bool force)
        {
            bool success = SetupAPI.RemoveDevice(selectedItem, force);
            if (success)
            {
                Items.Remove(SelectedItem);
                SelectedItem = null;
                MessageBox.Show("Success !");
            }
            else
                MessageBox.Show("Failed ! Force may be needed. Check logs");
        }
        /// <summary>
        /// Requires Windows 10 build 10240 or later and a selected item.
        /// </summary>
        private bool CanExecuteRemoveOem()
        {
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240, 0))
                return false;
            return SelectedItem != null;
        }
        /// <summary>
        /// The first sort is ascending and leaves the toggle as it is; every later call flips the
        /// toggle, even for a different column, for example Provider gives ascending, Provider
        /// again gives descending, and then Class gives ascending.
        /// </summary>
        public void ExecuteSortByName(object parameter)
        {
            if (parameter is not string propertyName || string.IsNullOrEmpty(propertyName))
                return;
            if (ItemsView.SortDescriptions.Any())
            {
                _sortAscending = !_sortAscending;
                ItemsView.SortDescriptions.Clear();
                ItemsView.SortDescriptions.Add(new SortDescription(propertyName, _sortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
            }
            else
                ItemsView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
        }
    }
}
