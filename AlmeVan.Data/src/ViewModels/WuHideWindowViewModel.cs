/*
 * Backs a window that lists updates the Windows Update Agent reports as not installed and lets the
 * user hide or unhide them. The constructor wires the commands and starts a scan at once. The scan
 * runs on a worker thread through COM late binding and keeps each update's live COM object on its
 * row, so hiding later writes straight back to that object. Those COM references belong to the
 * rows and are released before every rescan and on close. Hide and unhide act on an explicit
 * multi-selection when one has been set, and otherwise on the single selected row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels;

public class WuHideWindowViewModel : ViewModelBase, IWuHideWindowViewModel
{
    /// <summary>
    /// Holds the explicit multi-selection from SetSelection; when it is empty, Selection() falls
    /// back to SelectedItem.
    /// </summary>
    private readonly IWindowService _windowService;
    private bool _loading;
    private bool _sortAscending = true;
    private ICollectionView _itemsView;
    private WuHideWindowModel _selectedItem;

    private Visibility _animationVisibility;
    private bool _animationStart;
    private string _statusText;
    private List<WuHideWindowModel> _selection = new();
    private readonly object _itemsLock = new();
    private bool _closed;

    public WuHideWindowViewModel(IWindowService windowService)
    {
        _windowService = windowService;

        Items = new();
        AnimationVisibility = Visibility.Collapsed;
        AnimationStart = false;
        StatusText = string.Empty;

        // Registers Items with WPF's binding engine for cross-thread access, because
        // AddUpdatesFromResult adds rows from the Task.Run worker.
        BindingOperations.EnableCollectionSynchronization(Items, _itemsLock);
        ItemsView = CollectionViewSource.GetDefaultView(Items);

        CloseWindowCommand = new RelayCommand(OnCloseWindow);
        RefreshCommand = new RelayCommand(ExecuteRefreshAsync, CanLoad);
        HideCommand = new RelayCommand(ExecuteHide, CanHide);
        UnhideCommand = new RelayCommand(ExecuteUnhide, CanUnhide);
        SortCommand = new RelayCommand(ExecuteSort);

        Messenger.Instance.AppClosing += OnCloseWindow;
        // Starts the first scan while the view model is being constructed, so the list begins
        // loading before the window is shown.
        RefreshCommand.Execute(null);
    }

    public ObservableCollection<WuHideWindowModel> Items { get; }

    public ICollectionView ItemsView
    {
        get => _itemsView;
        set
        {
            _itemsView = value;
            OnPropertyChanged(nameof(ItemsView));
        }
    }

    public WuHideWindowModel SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (_selectedItem != value)
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }

    public Visibility AnimationVisibility
    {
        get => _animationVisibility;
        set
        {
            _animationVisibility = value;
            OnPropertyChanged(nameof(AnimationVisibility));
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

    public string StatusText
    {
        get => _statusText;
        set
        {
            _statusText = value;
            OnPropertyChanged(nameof(StatusText));
        }
    }

    public ICommand CloseWindowCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand HideCommand { get; }
    public ICommand UnhideCommand { get; }
    public ICommand SortCommand { get; }

    /// <summary>
    /// While a scan is running this returns false, which disables Refresh so that a second scan
    /// cannot clear Items while the first is still filling it.
    /// </summary>
    private bool CanLoad()
    {
        return !_loading;
    }

    public void SetSelection(IEnumerable<WuHideWindowModel> items)
    {
        // A null argument becomes an empty list, so Selection() falls back to the single
        // SelectedItem. The requery then makes WPF re-evaluate CanHide and CanUnhide for the new
        // selection.
        _selection = items?.ToList() ?? new List<WuHideWindowModel>();
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// An explicit multi-selection takes priority. With none, this returns SelectedItem alone, or
    /// an empty list when nothing is selected.
    /// </summary>
    private List<WuHideWindowModel> Selection()
    {
        if (_selection.Count > 0)
        {
            return _selection;
        }

        return SelectedItem == null ? new List<WuHideWindowModel>() : new List<WuHideWindowModel> { SelectedItem };
    }

    /// <summary>
    /// This is true when at least one target is still visible. A mixed selection therefore enables
    /// both Hide and Unhide.
    /// </summary>
    private bool CanHide()
    {
        return Selection().Any(item => !item.IsHidden);
    }

    private bool CanUnhide()
    {
        return Selection().Any(item => item.IsHidden);
    }

    /// <summary>
    /// Releases every row's COM update and nulls the reference, even when the release throws, so no
    /// row keeps pointing at a released object.
    /// </summary>
    private void ReleaseComUpdates()
    {
        foreach (var item in Items)
        {
            if (item.ComUpdate != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item.ComUpdate);
                }
                catch (Exception ex)
                {
                    NewLogs.AddWarning(LogEntry.ActionType.Tools, "ReleaseComObject: " + ex.Message);
                }

                item.ComUpdate = null;
            }
        }
    }

    /// <summary>
    /// Reached from the close command and from the app-closing event. Unsubscribing first keeps a
    /// later app-closing signal from running this again.
    /// </summary>
    private void OnCloseWindow()
    {
        Messenger.Instance.AppClosing -= OnCloseWindow;
        lock (_itemsLock)
        {
            _closed = true;
            ReleaseComUpdates();
        }
        _windowService.CloseWindow(this);
    }

    private void ExecuteHide()
    {
        SetHidden(true);
    }

    private void ExecuteUnhide()
    {
        SetHidden(false);
    }

    private void SetHidden(bool hide)
    {
        // Only items whose state would actually change are kept. Hiding three rows of which one is
        // already hidden touches two.
        var targets = Selection().Where(item => item.IsHidden != hide).ToList();

        if (targets.Count == 0)
        {
            return;
        }

        var failedTitles = new List<string>();

        foreach (var item in targets)
        {
            try
            {
                dynamic update = item.ComUpdate;
                // The COM object is written before the model, so a row's IsHidden changes only
                // after the agent accepted the change.
                update.IsHidden = hide;
                item.IsHidden = hide;
                NewLogs.AddMessage(LogEntry.ActionType.Tools, "Windows Update " + (hide ? "hidden" : "unhidden") + ": " + item.Title);
            }
            catch (Exception ex)
            {
                failedTitles.Add(item.Title + ": " + ex.Message);
                NewLogs.AddCritical(LogEntry.ActionType.Tools, item.Title + ": " + ex.Message);
            }
        }

        UpdateStatusText();
        CommandManager.InvalidateRequerySuggested();

        if (failedTitles.Count > 0)
        {
            var action = hide ? "hide" : "unhide";
            // Example: hiding 3 updates where one fails gives "Unable to hide 1 of 3 update(s):"
            // followed by that title and its error.
            var message = $"Unable to {action} {failedTitles.Count} of {targets.Count} update(s):\n\n" + string.Join("\n", failedTitles);
            MessageBox.Show(message, "Windows Update Manager", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task ExecuteRefreshAsync()
    {
        _loading = true;
        AnimationVisibility = Visibility.Visible;
        AnimationStart = true;
        StatusText = "Searching for updates...";

        // The old COM objects are released before the rows are cleared, because after clearing
        // nothing would still reach them.
        if (Items.Count > 0)
        {
            ReleaseComUpdates();
            Items.Clear();
        }

        var failed = false;

        await Task.Run(() =>
        {
            dynamic session = null;
            dynamic searcher = null;

            try
            {
                // A null type means the update agent's COM class is not registered. The method
                // then stops without searching.
                var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session");

                if (sessionType == null)
                {
                    // StatusText is set through the dispatcher because this code runs on the
                    // worker thread.
                    failed = true;
                    System.Windows.Application.Current.Dispatcher.Invoke(() => StatusText = "Windows Update API is not available on this system.");
                    return;
                }

                session = Activator.CreateInstance(sessionType);
                searcher = session.CreateUpdateSearcher();
                // "IsInstalled=0" asks the agent only for updates that are not installed. Hidden
                // updates are still returned, flagged by IsHidden.
                dynamic searchResult = searcher.Search("IsInstalled=0");
                AddUpdatesFromResult(searchResult.Updates);
            }
            catch (Exception ex)
            {
                failed = true;
                NewLogs.AddCritical(LogEntry.ActionType.Tools, ex.Message);
                System.Windows.Application.Current.Dispatcher.Invoke(() => StatusText = "Error: " + ex.Message);
            }
            finally
            {
                // Only the session and searcher are released here. The individual update objects
                // stay alive inside the rows.
                if (searcher != null)
                {
                    try { Marshal.ReleaseComObject(searcher); } catch (Exception) { }
                }

                if (session != null)
                {
                    try { Marshal.ReleaseComObject(session); } catch (Exception) { }
                }
            }
        });

        _loading = false;
        AnimationVisibility = Visibility.Collapsed;
        AnimationStart = false;
        // When the search succeeded, this replaces the searching status with the final counts.
        if (!failed)
        {
            UpdateStatusText();
        }
    }

    private void AddUpdatesFromResult(dynamic updates)
    {
        foreach (dynamic update in updates)
        {
            // This read sits outside the per-update try. If it fails, the whole loop ends and the
            // outer catch reports it as the search error.
            bool isHidden = update.IsHidden;

            try
            {
                // Each optional field has its own try, so one missing property leaves its default
                // and does not drop the update.
                string kbArticle = "N/A";

                try
                {
                    var kbIds = update.KBArticleIDs;

                    if (kbIds != null && kbIds.Count > 0)
                    {
                        // Only the first KB ID is shown. For example, ID 123456 becomes
                        // "KB123456".
                        kbArticle = "KB" + kbIds.Item(0);
                    }
                }
                catch (Exception) { }

                string category = "General";

                try
                {
                    var categories = update.Categories;

                    if (categories != null && categories.Count > 0)
                    {
                        // The last category in the collection is used as the label.
                        category = categories.Item(categories.Count - 1).Name;
                    }
                }
                catch (Exception) { }

                try
                {
                    string driverClass = update.DriverClass;

                    if (!string.IsNullOrEmpty(driverClass))
                    {
                        // A driver class is put before the category. For example, "Display" with
                        // "Drivers" gives "Display — Drivers".
                        category = driverClass + " — " + category;
                    }
                }
                catch (Exception) { }

                string updateId = string.Empty;

                try
                {
                    updateId = update.Identity.UpdateID;
                }
                catch (Exception) { }

                string driverHardwareId = string.Empty;

                try
                {
                    // A null hardware ID becomes empty. Others are upper-cased invariantly so that
                    // their case is consistent.
                    driverHardwareId = (update.DriverHardwareID ?? string.Empty).ToUpperInvariant();
                }
                catch (Exception) { }

                // The live COM update is stored on the row. ReleaseComUpdates releases it later,
                // and SetHidden writes through it.
                lock (_itemsLock)
                {
                    if (_closed)
                    {
                        Marshal.ReleaseComObject(update);
                        continue;
                    }

                    Items.Add(new WuHideWindowModel
                    {
                        Title = update.Title ?? string.Empty,
                        KBArticle = kbArticle,
                        UpdateId = updateId,
                        Category = category,
                        DriverHardwareID = driverHardwareId,
                        IsHidden = isHidden,
                        ComUpdate = update
                    });
                }
            }
            catch (Exception ex)
            {
                NewLogs.AddWarning(LogEntry.ActionType.Tools, ex.Message);
            }
        }
    }

    private void UpdateStatusText()
    {
        var total = Items.Count;
        var hidden = Items.Count(x => x.IsHidden);
        // For example, 5 rows with 2 hidden gives "5 update(s) found — 2 hidden".
        StatusText = $"{total} update(s) found — {hidden} hidden";
    }

    public void ExecuteSort(object parameter)
    {
        var property = parameter as string;

        if (string.IsNullOrEmpty(property))
        {
            return;
        }

        // One shared flag controls the direction for every column. The first click sorts
        // ascending, and each later click flips the flag, even when a different column is clicked.
        // For example, clicking Title twice gives descending, and clicking Category next gives
        // ascending.
        if (ItemsView.SortDescriptions.Any())
        {
            _sortAscending = !_sortAscending;
            ItemsView.SortDescriptions.Clear();
            ItemsView.SortDescriptions.Add(new SortDescription(property, _sortAscending ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
        else
        {
            ItemsView.SortDescriptions.Add(new SortDescription(property, ListSortDirection.Ascending));
        }
    }
}
