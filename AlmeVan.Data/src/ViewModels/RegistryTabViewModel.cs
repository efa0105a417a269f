/*
 * Drives the registry cleaner tab: a scan fills RegistryView, the user ticks rows, and apply
 * deletes the ticked keys or values. RegistryView is shared with the scan through a lock
 * registered with BindingOperations, so CleanupEngine can add rows through RegistryViewAddItem
 * from another thread while the bound grid reads them. The default collection view filters rows by
 * RegSearch against name and path. Fix tracks whether any row is ticked and gates the apply
 * command, AllChecked mirrors whether every row is ticked, and Count with IssueColor report the
 * result after each scan or apply.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.Win32;

namespace AlmeVan.Data.ViewModels;

public class RegistryTabViewModel : ViewModelBase, IRegistryTabViewModel
{
    private Brush _issueColor = Brushes.Orange;
    private Brush _issueColorFile = Brushes.LightGreen;
    private string _regSearch;
    private string _count = "0";
    private bool _fix;
    
    
    private Visibility _animationVisibility = Visibility.Hidden;
    private bool _animationStart;
    private Visibility _countResult = Visibility.Hidden;

    private bool _allChecked;
    /// <summary>
    /// 90 while the list is empty or scanning; set to NaN after a scan with results so the column
    /// sizes to its content.
    /// </summary>
    private double _columnWidth = 90;

    public double ColumnWidth
    {
        get { return _columnWidth; }
        set
        {
            _columnWidth = value;
            OnPropertyChanged(nameof(ColumnWidth));
        }
    }
    
    public RegistryTabModel SelectedItem { get; set; }
    
    
    public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Registry_2r.png";
    public string HeaderText { get; } = "Nav_Registry";

    /// <summary>
    /// Static, so every instance shares this one lock object; it guards RegistryView and the
    /// refresh of its view.
    /// </summary>
    private static readonly object _registryItemsLock = new object();
    
    /// <summary>
    /// Rows found by the scan; cleared at the start of each scan.
    /// </summary>
    public ObservableCollection<RegistryTabModel> RegistryView { get; } = new ObservableCollection<RegistryTabModel>();
    public string UserSid { get; } = WindowsIdentity.GetCurrent()?.User?.Value;


    public Brush IssueColor
    {
        get => _issueColor;
        set
        {
            _issueColor = value;
            OnPropertyChanged(nameof(IssueColor));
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

    public string RegSearch
    {

        get { return _regSearch; }
        set
        {
            _regSearch = value;
            OnPropertyChanged(nameof(RegSearch));
            // Refresh reapplies RegFilter to every row; it is taken under the lock so rows being
            // added by a scan cannot change the collection mid-refresh.
            lock (_registryItemsLock)
            {
                ItemsView.Refresh();
            }
        }

    }

    /// <summary>
    /// GetDefaultView returns the same view each time for the same collection, so the filter set in
    /// the constructor stays in effect.
    /// </summary>
    public ICollectionView ItemsView => CollectionViewSource.GetDefaultView(RegistryView);

    public Visibility CountResult
    {
        get { return _countResult; }
        set
        {
            _countResult = value;
            OnPropertyChanged(nameof(CountResult));
        }
    }


    public string Count
    {

        get { return _count; }
        set
        {
            _count = value;
            OnPropertyChanged(nameof(Count));
        }

    }

    public RegistrySettings RegistrySettings
    {
        get => App.AppData.Options.Registry;
        set
        {
            App.AppData.Options.Registry = value;
            OnPropertyChanged(nameof(RegistrySettings));
        }
    }

    public bool Fix {
        get { return _fix; }
        set
        {
            _fix = value;
            OnPropertyChanged(nameof(Fix));
        }

    }

    public bool AllChecked
    {
        get { return _allChecked; }
        set
        {
            _allChecked = value;
            OnPropertyChanged(nameof(AllChecked));
        }
    }
    
    public Visibility AnimationVisibility
    {
        get { return _animationVisibility; }
        set
        {
            _animationVisibility = value;
            OnPropertyChanged(nameof(AnimationVisibility));
        }
    }
    
    public bool AnimationStart
    {
        get { return _animationStart; }
        set
        {
            _animationStart = value;
            OnPropertyChanged(nameof(AnimationStart));
        }
    }

    public RegistryTabViewModel()
    {
        // Must run before any cross-thread add: WPF then takes _registryItemsLock whenever it
        // reads the collection.
        BindingOperations.EnableCollectionSynchronization(RegistryView, _registryItemsLock);
        ItemsView.Filter = o => RegFilter(o as RegistryTabModel);

        // Scan is enabled only while at least one scan category is on, and apply only while Fix is
        // true.
        SearchReg = new RelayCommand(async () => await ExecuteSearchRegistryAsync(), CanExecuteSearchRegistry);
        DefaultCommand = new RelayCommand(ExecuteDefaultCommand);
        ContextLocationRegCommand = new RelayCommand(ExecuteContextLocationRegCommand);
        CheckAllCommand = new RelayCommand(ExecuteCheckAllCommand);
        CheckCommand = new RelayCommand(ExecuteCheckCommand);
        EnableAllRegOptionCommand = new RelayCommand(ExecuteEnableAllRegOptionCommand);
        DisableAllRegOptionCommand = new RelayCommand(ExecuteDisableAllRegOptionCommand);
        ApplyRegCommand = new RelayCommand(async () => await ExecuteApplyRegCommand(), CanExecuteApplyRegCommand);
    }

    public ICommand SearchReg { get; }
    public ICommand ApplyRegCommand { get; }
    public ICommand DefaultCommand { get; }
    public ICommand ContextLocationRegCommand { get; }
    public ICommand CheckAllCommand { get; }
    public ICommand CheckCommand { get; }
    public ICommand EnableAllRegOptionCommand { get; }
    public ICommand DisableAllRegOptionCommand { get; }


    public void RegistryViewAddItem(RegistryTabModel item)
    {
        // Called by the scan, possibly from a worker thread, so the add takes the same lock the
        // view uses.
        lock (_registryItemsLock) { RegistryView.Add(item); }
    }

    private async Task ExecuteApplyRegCommand()
    {
        // Deletion runs inside ImpersonateUser.RunImpersonatedSystemAsync and receives the whole
        // collection.
        await ImpersonateUser.RunImpersonatedSystemAsync(async () =>
        {
            await CleanupEngine.DeleteRegistryKeyorValue(RegistryView);
        });

        AllChecked = false;
        // The count is taken after deletion, so it reflects whatever rows remain in RegistryView.
        Count = this.RegistryView.Count.ToString();

        // The colour turns green only when no rows remain; Fix is reset either way, which disables
        // apply until a row is ticked again.
        if (Count == "0")
        {
            IssueColor = Brushes.LightGreen;
            Fix = false;
        }
        else
        {
            IssueColor = Brushes.Orange;
            Fix = false;
        }
    }

    private void ExecuteEnableAllRegOptionCommand()
    {
        RegistrySettings.OptionAllOn();
    }

    private void ExecuteDisableAllRegOptionCommand()
    {
        RegistrySettings.OptionFalse();
    }

    private void ExecuteCheckAllCommand(object value)
    {
        // value is the header checkbox state; rows already in that state are not assigned, and Fix
        // follows the header.
        foreach (var item in RegistryView)
        {
            if (item.Check != (bool)value)
                item.Check = (bool)value;
        }
        Fix = (bool)value;
    }

    private void ExecuteCheckCommand(object value)
    {
        // value is the row's new state. Unticking always clears AllChecked but clears Fix only
        // when no row is still ticked; ticking sets Fix and sets AllChecked only when every row is
        // ticked. E.g. with three rows, unticking one while another stays ticked returns early
        // with Fix still true.
        if ((bool)value == false)
        {
            AllChecked = false;
            foreach (var item in RegistryView)
            {
                if (item.Check)
                    return;
            }
            Fix = false;
        }
        else
        {
            Fix = true;
            foreach (var item in RegistryView)
            {
                if (!item.Check)
                    return;
            }
            AllChecked = true;
        }
    }

    private bool CanExecuteApplyRegCommand()
    {
        return Fix;
    }

    private void ExecuteContextLocationRegCommand(object parameter)
    {
        // The context menu's parameter wins; the selected row is the fallback.
        RegistryTabModel? target = parameter as RegistryTabModel ?? SelectedItem;
        if (target == null || string.IsNullOrWhiteSpace(target.Path)) return;

        // regedit opens on the last key that was selected, read from HKCU.
        string regeditPath = "Computer\\" + target.Path;
        // CreateSubKey opens the key or creates it when missing, and the stored path carries the
        // "Computer\" prefix ahead of the row's path.
        using (var lastKey = Registry.CurrentUser.CreateSubKey(
                   @"SOFTWARE\Microsoft\Windows\CurrentVersion\Applets\Regedit"))
            lastKey?.SetValue("LastKey", regeditPath);

        // regedit is started elevated; declining the prompt just leaves it closed.
        var psi = new ProcessStartInfo
        {
            UseShellExecute = true,
            Verb = "runas",
            Arguments = "-m",
            FileName = "regedit.exe"
        };
        try
        {
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            // Declined the UAC prompt, or regedit itself failed to start.
            NewLogs.AddWarning(LogEntry.ActionType.Registry, "Open registry location failed: " + ex.Message);
        }
    }

    private void ExecuteDefaultCommand()
    {
        RegistrySettings.OptionTrueOrDefault();
    }

    private bool CanExecuteSearchRegistry()
    {
        // Any one of the six categories is enough to enable the scan.
        if (RegistrySettings.Interfaces
            || RegistrySettings.Classes
            || RegistrySettings.Folders
            || RegistrySettings.AppPaths
            || RegistrySettings.Shellbags
            || RegistrySettings.FirewallRules)
            return true;

        return false;

    }

    private async Task ExecuteSearchRegistryAsync()
    {
        // Resets the result before scanning: hides the count, empties the list and restores the
        // fixed column width.
        CountResult = Visibility.Hidden;
        RegistryView.Clear();
        Fix = false;
        AllChecked = false;
        ColumnWidth = 90;

        AnimationVisibility = Visibility.Visible;
        AnimationStart = true;
        // try/finally so an exception mid-scan cannot leave the main tabs and the spinner locked.
        Messenger.Instance.EnableMainTabs(false);
        try
        {
            await CleanupEngine.SearchRegAsync(this);
        }
        finally
        {
            Messenger.Instance.EnableMainTabs(true);
            AnimationVisibility = Visibility.Hidden;
            AnimationStart = false;
        }

        // Reached only when the scan returned normally; an exception leaves the count hidden.
        CountResult = Visibility.Visible;

        if (RegistryView.Count != 0)
        {
            IssueColor = Brushes.Orange;
            Count = RegistryView.Count.ToString();
            // NaN is WPF's Auto width, so the column fits the found entries.
            ColumnWidth = double.NaN;
        }
        else
        {
            IssueColor = Brushes.LightGreen;
            Count = "0";
        }
    }

    private bool RegFilter(RegistryTabModel item)
    {
        // A null search shows every row, and an empty string does too, since IndexOf with an empty
        // string returns 0. Otherwise the search must be a case-insensitive substring of the name
        // or the path, e.g. "run" matches a path ending in "\Run".
        return RegSearch == null
               || item.Name.IndexOf(RegSearch, StringComparison.OrdinalIgnoreCase) != -1
               || item.Path.IndexOf(RegSearch, StringComparison.OrdinalIgnoreCase) != -1;
    }
}
