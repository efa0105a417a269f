/*
 * Lists installed store packages, rates each one for removal and removes the user's checked rows.
 * A load runs on a worker thread, fills Items and assigns a status from framework dependencies,
 * signature kind and a catalog lookup. Items is wrapped by a filtered, sortable view. A tri-state
 * SelectAll is kept in sync with the per-row check boxes through two guard flags, so bulk changes
 * and sync updates do not feed back into each other. The shared _loading flag keeps a refresh and
 * a removal from overlapping. The animation properties are shown while either one runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;
using ComponentModel = System.ComponentModel;
using Interfaces = AlmeVan.Data.Interfaces;
using OS = System.OperatingSystem;
using Path = System.IO.Path;

#pragma warning disable CA1416

namespace AlmeVan.Data.ViewModels
{
    public class AppX_WindowViewModel : ViewModelBase, IAppX_WindowViewModel
    {
        #region Fields
        private readonly IWindowService _windowService;
        /// <summary>
        /// Set for the whole duration of a load or a removal. Both the Refresh and remove commands
        /// read it to decline a second run.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Only meaningful after the first sort; each later sort request flips it before it is
        /// used.
        /// </summary>
        private bool _sortAscending = true;
        private bool _syncingSelection;        // SelectAll <-> item sync guard
        private bool _bulkUpdating;            // suppress per-item notifications
        private readonly object _itemsLock = new object();
        #endregion

        #region Constructor
        public AppX_WindowViewModel(IWindowService windowService)
        {
            AnimationVisibility = System.Windows.Visibility.Collapsed;
            AnimationStart = false;
            Messenger.Instance.AppClosing += OnCloseWindow;                      // subscribe to AppClosing event
            _windowService = windowService;                                      // assign injected window service
            Items = new ObservableCollection<AppX_WindowModel>();                // initialize source collection
            ItemsView = CollectionViewSource.GetDefaultView(Items);              // create filtered view over Items
            ApplyFilter();                                                       // apply HideProtected filter
            RemoveAppxCommand = new RelayCommand(ExecuteRemoveAppxAsync, CanExecuteRemoveAppx); // register remove command
            CloseWindowCommand = new RelayCommand(OnCloseWindow);                // register close window command
            SortCommand = new RelayCommand(ExecuteSortByName);                   // register sort command
            Refresh = new RelayCommand(LoadAppxAsync, CanLoadAppxAsync);         // register refresh command
            // Lets LoadAppxAsync add rows from its Task.Run worker while the view is bound to
            // Items on the UI thread.
            BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);
            // The initial load starts from the constructor and is not awaited, so the window can
            // open while the list is still empty.
            Refresh.Execute(null);
        }
        #endregion

        #region Commands
        public ICommand Refresh { get; }

        public ICommand DragMoveCommand { get; }

        public ICommand SortCommand { get; }

        public ICommand CloseWindowCommand { get; }

        public ICommand RemoveAppxCommand { get; }
        #endregion
        
        #region Properties
        public ComponentModel.ICollectionView ItemsView
        {
            get => field;
            set
            {
                field = value;
                OnPropertyChanged(nameof(ItemsView));
            }
        }

        public System.Windows.Visibility AnimationVisibility
        {
            get => field;
            set
            {
                field = value;
                OnPropertyChanged(nameof(AnimationVisibility));
            }
        }

        public bool AnimationStart
        {
            get => field;
            set
            {
                field = value;
                OnPropertyChanged(nameof(AnimationStart));
            }
        }

        public ObservableCollection<AppX_WindowModel> Items { get; }

        public AppX_WindowModel SelectedItem
        {
            get => field;
            set
            {
                if (!ReferenceEquals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    // This flag tracks only the single highlighted row. The remove command's
                    // availability is decided separately by the checked rows.
                    IsRemoveAppxEnabled = field != null;
                }
            }
        }

        public bool IsRemoveAppxEnabled
        {
            get => field;
            set
            {
                if (field != value)
                {
                    field = value;
                    OnPropertyChanged(nameof(IsRemoveAppxEnabled));
                }
            }
        }

        /// <summary>
        /// True when every removable row is checked, false when none are, and null for a partial
        /// selection. A null assignment never changes the rows.
        /// </summary>
        public bool? SelectAll
        {
            get => field;
            set
            {
                if (field == value)
                    return;

                field = value;
                OnPropertyChanged(nameof(SelectAll));

                // Items is used here and not the filtered view, so selecting all also checks
                // removable rows that are currently hidden.
                if (value.HasValue && !_syncingSelection)
                {
                    _bulkUpdating = true;
                    foreach (var item in Items)
                        item.IsSelected = value.Value && item.CanRemove;   // skip Protected items
                    _bulkUpdating = false;
                    // The per-item handler was muted during the loop, so the remove command's
                    // CanExecute is re-queried once here.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        private bool _hideProtected = true;

        // Filters the list to removable apps only.
        public bool HideProtected
        {
            get => _hideProtected;
            set
            {
                if (_hideProtected == value) return;
                _hideProtected = value;
                OnPropertyChanged(nameof(HideProtected));
                ApplyFilter();
            }
        }

        private void ApplyFilter()
        {
            if (ItemsView == null) return;
            // The filter receives each item as an object. With the flag off, the null filter shows
            // every row including protected ones.
            ItemsView.Filter = HideProtected
                ? o => o is AppX_WindowModel m && m.CanRemove
                : null;
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Check if the AppX loading operation is running
        /// </summary>
        private bool CanLoadAppxAsync()
        {
            return !_loading;
        }

        /// <summary>
        /// Close the window
        /// </summary>
        private void OnCloseWindow()
        {
            // Unsubscribing first means a later AppClosing broadcast no longer reaches this closed
            // instance.
            Messenger.Instance.AppClosing -= OnCloseWindow;                               // unsubscribe from AppClosing event
            _windowService.CloseWindow(this);                                             // close this window
        }

        /// <summary>
        /// List all installed AppX packages
        /// </summary>
        private async Task LoadAppxAsync()
        {
            _loading = true;
            AnimationVisibility = System.Windows.Visibility.Visible;
            AnimationStart = true;

            // The handlers are detached before Clear so discarded rows stop calling back into this
            // view model.
            UnsubscribeAllItems();
            if (Items.Count != 0) Items.Clear();

            try
            {
            await Task.Run(() =>
            {
                // On an OS older than that build the list stays empty, and the method still
                // finishes by resetting the loading state.
                if (!OS.IsWindowsVersionAtLeast(10, 0, 10240, 0)) return;

                // The packages are materialized once because they are enumerated twice: once to
                // collect dependencies and once to build rows.
                var packages = AppX_Manager.ListAppx().ToList();
                var usedFrameworks = BuildUsedFrameworkSet(packages);

                foreach (var package in packages)
                {
                    // Null packages and packages without a full name are skipped, because the full
                    // name is later used as the removal key.
                    if (package == null || string.IsNullOrWhiteSpace(package.Id.FullName)) continue;
                    // A COMException while reading a package drops that row without logging. Any
                    // other exception writes the stack trace as a critical Tools log entry.
                    try
                    {
                        var row = new AppX_WindowModel
                        {
                            Name = SafeGetDisplayName(package),
                            Path = package.Id.FullName,
                            Description = package.Description,
                            Version = $"{package.Id.Version.Major}.{package.Id.Version.Minor}.{package.Id.Version.Build}",
                            PublisherDisplayName = package.PublisherDisplayName,
                            Status = GetRemovalStatus(package, usedFrameworks)
                        };
                        // Each row is watched so that a manual check or uncheck refreshes
                        // SelectAll and the remove command.
                        row.PropertyChanged += OnItemPropertyChanged;
                        lock (_itemsLock)
                        {
                            Items.Add(row);
                        }
                    }
                    catch (COMException)
                    {

                    }
                    // Something went wrong while processing an AppX package.
                    catch (Exception exception)
                    {
                        NewLogs.AddCritical(LogEntry.ActionType.Tools, exception.StackTrace);
                    }
                }
            });
            }
            finally
            {
            // This runs after the worker finishes, so the tri-state reflects the rows just loaded.
            SyncSelectAllState();
            _loading = false;
            AnimationVisibility = System.Windows.Visibility.Collapsed;
            AnimationStart = false;
            }
        }

        /// <summary>
        /// Collects the full names of every dependency of every package, compared without regard to
        /// case. A package whose Dependencies throws contributes nothing, and the rest are still
        /// scanned.
        /// </summary>
        private static HashSet<string> BuildUsedFrameworkSet(System.Collections.Generic.IEnumerable<Windows.ApplicationModel.Package> packages)
        {
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!OS.IsWindowsVersionAtLeast(10, 0, 10240, 0)) return used;

            foreach (var package in packages)
            {
                try
                {
                    foreach (var depend in package.Dependencies)
                    {
                        if (!string.IsNullOrWhiteSpace(depend?.Id?.FullName))
                            used.Add(depend.Id.FullName);
                    }
                }
                catch (Exception) { }
            }

            return used;
        }

        /// <summary>
        /// The rules are tried in order and the first match wins. A framework is UsedFramework if
        /// another package depends on it and Safe otherwise. Resource packages and system-signed
        /// packages are Protected, and everything else comes from AppXCatalog by package name. Any
        /// exception, or an OS too old for these checks, gives Unknown.
        /// </summary>
        private static AppXRemovalStatus GetRemovalStatus(Windows.ApplicationModel.Package package, HashSet<string> usedFrameworks)
        {
            try
            {
                if (OS.IsWindowsVersionAtLeast(10, 0, 10240, 0))
                {
                    if (package.IsFramework)
                        return usedFrameworks.Contains(package.Id.FullName)
                            ? AppXRemovalStatus.UsedFramework
                            : AppXRemovalStatus.Safe;

                    if (package.IsResourcePackage)
                        return AppXRemovalStatus.Protected;
                }

                // Reading the signature kind is guarded by build 14393 separately, so on an older
                // build a package skips this rule and reaches the catalog lookup.
                if (OS.IsWindowsVersionAtLeast(10, 0, 14393, 0) &&
                    package.SignatureKind == Windows.ApplicationModel.PackageSignatureKind.System)
                    return AppXRemovalStatus.Protected;

                if (OS.IsWindowsVersionAtLeast(10, 0, 10240, 0))
                    return AppXCatalog.Lookup(package.Id.Name);
            }
            catch (Exception) { }

            return AppXRemovalStatus.Unknown;
        }

        private async Task ExecuteRemoveAppxAsync()
        {
            // A snapshot is taken with ToList because the loop below removes entries from Items.
            // The snapshot includes checked rows hidden by the filter.
            var targets = Items.Where(i => i.IsSelected).ToList();
            if (targets.Count == 0)
                return;

            var confirm = MessageBox.Show(
                BuildConfirmMessage(targets),
                "Store Appx manager",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes)
                return;

            // Disable the main tabs while the removal is in progress.
            Messenger.Instance.EnableMainTabs(false);
            // Setting _loading and forcing a re-query disables both Refresh and remove while the
            // loop awaits each removal.
            _loading = true;
            CommandManager.InvalidateRequerySuggested();
            AnimationVisibility = Visibility.Visible;
            AnimationStart = true;
            int removed = 0;
            int failed = 0;
            try
            {
                foreach (var item in targets)
                {
                    bool ok = false;
                    try
                    {
                        // Packages are removed one at a time by full name. A thrown exception is
                        // logged as a warning and counted as a failure, the same as a false
                        // result.
                        ok = await AppX_Manager.RemoveAppXAsync(item.Path);
                    }
                    catch (Exception ex)
                    {
                        NewLogs.AddWarning(LogEntry.ActionType.Tools, "Remove failed for " + item.Name + " : " + ex.Message);
                    }

                    if (ok)
                    {
                        // A row leaves Items only after its removal succeeded, so failed rows stay
                        // listed and stay checked.
                        item.PropertyChanged -= OnItemPropertyChanged;
                        Items.Remove(item);
                        removed++;
                    }
                    else
                    {
                        failed++;
                    }
                }
            }
            finally
            {
                // The finally block restores the loading flag, the animation, the SelectAll state
                // and the main tabs even if the loop throws.
                _loading = false;
                AnimationVisibility = Visibility.Collapsed;
                AnimationStart = false;
                SyncSelectAllState();
                Messenger.Instance.EnableMainTabs(true);
            }

            // A summary is shown only when something failed; a fully successful run ends without a
            // message.
            if (failed > 0)
            {
                MessageBox.Show(
                    $"{removed} application(s) removed, {failed} failed." +
                    Environment.NewLine + "See the Logs window for details.",
                    "Store Appx manager", MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Builds the confirmation text with a singular or plural noun and at most the first 15
        /// names. For example, 20 items list 15 names followed by "… (+5)".
        /// </summary>
        private static string BuildConfirmMessage(IReadOnlyList<AppX_WindowModel> items)
        {
            var sb = new StringBuilder();
            sb.Append("This will remove the following ");
            sb.Append(items.Count);
            sb.Append(items.Count > 1 ? " applications" : " application");
            sb.Append(" for ALL users:").Append(Environment.NewLine).Append(Environment.NewLine);

            const int maxNames = 15;
            int shown = Math.Min(items.Count, maxNames);
            for (int i = 0; i < shown; i++)
                sb.Append("  • ").Append(items[i].Name).Append(Environment.NewLine);

            if (items.Count > maxNames)
                sb.Append("  … (+").Append(items.Count - maxNames).Append(')').Append(Environment.NewLine);

            sb.Append(Environment.NewLine).Append("Continue?");
            return sb.ToString();
        }

        private bool CanExecuteRemoveAppx()
        {
            if (!OS.IsWindowsVersionAtLeast(10, 0, 10240, 0) || _loading)
                return false;
            // The command is enabled by any checked row, including rows hidden by the filter.
            return Items.Any(i => i.IsSelected);
        }

        private void OnItemPropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes made while SelectAll is applying a bulk update are ignored here, since that
            // setter re-queries once when it finishes.
            if (e.PropertyName != nameof(AppX_WindowModel.IsSelected) || _bulkUpdating)
                return;

            SyncSelectAllState();
            CommandManager.InvalidateRequerySuggested();
        }

        private void SyncSelectAllState()
        {
            int removableCount = Items.Count(i => i.CanRemove);
            int selectedCount = Items.Count(i => i.IsSelected);
            // Zero checked rows always gives false, even if there are no removable rows. For
            // example, with 5 removable rows, 5 checked gives true and 2 checked gives null.
            bool? state = selectedCount == 0 ? false
                        : selectedCount == removableCount ? true
                        : null;

            // The guard makes the SelectAll setter update only the check box and not push the
            // value back onto the rows.
            _syncingSelection = true;
            SelectAll = state;
            _syncingSelection = false;
        }

        private void UnsubscribeAllItems()
        {
            foreach (var item in Items)
                item.PropertyChanged -= OnItemPropertyChanged;
        }
        
        /// <summary>
        /// The first call sorts ascending by the named property. Each later call flips the
        /// direction and replaces the sort, even when a different property is named. For example,
        /// three calls with Name give ascending, then descending, then ascending.
        /// </summary>
        public void ExecuteSortByName(object parameter)
        {
            if (!(parameter is string propertyName) || string.IsNullOrEmpty(propertyName))
                return;

            if (ItemsView.SortDescriptions.Any())
            {
                _sortAscending = !_sortAscending;
                ItemsView.SortDescriptions.Clear();
                ItemsView.SortDescriptions.Add(new ComponentModel.SortDescription(propertyName, _sortAscending ? ComponentModel.ListSortDirection.Ascending : ComponentModel.ListSortDirection.Descending));
            }
            else
            {
                ItemsView.SortDescriptions.Add(new ComponentModel.SortDescription(propertyName, ComponentModel.ListSortDirection.Ascending));
            }
        }
        
        /// <summary>
        /// Get the package's DisplayName
        /// </summary>
        private static string SafeGetDisplayName(Windows.ApplicationModel.Package package)
        {
            // An empty name is returned on older builds or when reading DisplayName throws, so one
            // bad package does not abort building its row.
            if (!OS.IsWindowsVersionAtLeast(10, 0, 10240, 0))
                return string.Empty;

            try
            {
                return package.DisplayName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
