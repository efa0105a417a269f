/*
 * Turns each tweak's checkbox into a system write. The constructor builds the catalog, drops
 * service tweaks whose service is absent, reads every item's live state with change handling
 * muted, and groups the items by pillar for the view. After that, flipping IsApplied on any item
 * raises OnItemChanged, which runs ToggleAsync to apply or revert on a worker thread, saves the
 * options and writes back the detected state. The shared _suppress flag keeps the view model's own
 * writes to IsApplied from re-entering that path. Reboot tweaks are compared against their state
 * at construction to drive the reboot notice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels;

public class OptimizerTabViewModel : ViewModelBase, IOptimizerTabViewModel
{
    /// <summary>
    /// Every catalog item kept after the service filter; the pillar lists, the status count, Revert
    /// all and the reboot check all read from it.
    /// </summary>
    private readonly List<OptimizationItem> _allItems;
    /// <summary>
    /// Applied state of each reboot-requiring tweak as detected at construction, keyed by Id; the
    /// reboot notice shows while any of them differs from it.
    /// </summary>
    private readonly Dictionary<string, bool> _rebootInitial;
    /// <summary>
    /// Set around every write to IsApplied made here, so OnItemChanged ignores that write instead
    /// of starting another apply or revert.
    /// </summary>
    private bool _suppress;
    /// <summary>
    /// Set after the first apply passes through EnsureRestorePoint, even when restore points were
    /// off then, so later applies in this session never create one.
    /// </summary>
    private bool _restorePointDone;
    private bool _rebootNeeded;

    public string HeaderImageSource { get; } =
        "pack://application:,,,/AlmeVan;component/Ressources/Optimize.png";

    public string HeaderText { get; } = "Nav_Optimize";

    public OptimizerTabViewModel()
    {
        // Service tweaks are kept only when their service exists on this machine; tweaks with any
        // other mechanism are always kept.
        _allItems = OptimizerEngine.BuildCatalog()
            .Where(i => i.Mechanism != OptMechanism.Service || OptimizerEngine.ServiceExists(i.ServiceName))
            .ToList();

        // Detect the live state of every toggle once, without firing a write.
        _suppress = true;
        foreach (OptimizationItem item in _allItems)
        {
            // A null from DetectApplied means the state cannot be read from the system, so the
            // saved list of applied Ids decides instead.
            item.IsApplied = OptimizerEngine.DetectApplied(item) ?? Settings.AppliedItemIds.Contains(item.Id);
            item.PropertyChanged += OnItemChanged;
        }
        _suppress = false;

        // Taken after detection so it holds the starting state; for example, a reboot tweak
        // detected off and then switched on now differs and raises the notice.
        _rebootInitial = _allItems.Where(i => i.RequiresReboot)
            .ToDictionary(i => i.Id, i => i.IsApplied);

        LatencyItems = _allItems.Where(i => i.Pillar == OptPillar.Latency).ToList();
        MemoryItems = _allItems.Where(i => i.Pillar == OptPillar.Memory).ToList();
        PrivacyItems = _allItems.Where(i => i.Pillar == OptPillar.Privacy).ToList();
        AdvancedItems = _allItems.Where(i => i.Pillar == OptPillar.Advanced).ToList();

        RevertAllCommand = new RelayCommand(async () => await RevertAllAsync(), () => !IsBusy);
        ClearStandbyCommand = new RelayCommand(async () => await ClearStandbyAsync(), () => !IsBusy);

        // The status text is a translated string holding the applied count, so it is rebuilt when
        // the language changes.
        Loc.Instance.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == "CurrentLanguage") UpdateStatus();
        };

        UpdateStatus();
    }

    public IReadOnlyList<OptimizationItem> LatencyItems { get; }
    public IReadOnlyList<OptimizationItem> MemoryItems { get; }
    public IReadOnlyList<OptimizationItem> PrivacyItems { get; }
    public IReadOnlyList<OptimizationItem> AdvancedItems { get; }
    public ICommand RevertAllCommand { get; }
    public ICommand ClearStandbyCommand { get; }

    public OptimizerSettings Settings => App.AppData.Options.Optimizer;

    public bool CreateRestorePoint
    {
        get => Settings.CreateRestorePoint;
        set
        {
            Settings.CreateRestorePoint = value;
            OnPropertyChanged(nameof(CreateRestorePoint));
            // Saved at once so the choice survives a restart.
            ManageOptions.SaveAll(false);
        }
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                OnPropertyChanged(nameof(SpinnerVisibility));
                OnPropertyChanged(nameof(ItemsEnabled));
                // Makes WPF query CanExecute again, so Revert all and Clear standby grey out while
                // busy.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public Visibility SpinnerVisibility => IsBusy ? Visibility.Visible : Visibility.Collapsed;
    public bool ItemsEnabled => !IsBusy;

    private string _busyText = Loc.T("Opt_Busy_Applying");

    public string BusyText
    {
        get => _busyText;
        private set => SetProperty(ref _busyText, value);
    }

    public Visibility RebootNoticeVisibility => _rebootNeeded ? Visibility.Visible : Visibility.Collapsed;

    private string _statusText = "";

    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    /// <summary>
    /// The item already holds its new value when this runs, so ToggleAsync reads IsApplied as the
    /// requested state.
    /// </summary>
    private async void OnItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_suppress || e.PropertyName != nameof(OptimizationItem.IsApplied)) return;
        await ToggleAsync((OptimizationItem)sender!);
    }

    private async Task ToggleAsync(OptimizationItem item)
    {
        // Everything outside the Task.Run block runs on the UI thread, so IsApplied and _suppress
        // are only changed there.
        bool desired = item.IsApplied;

        // Only an apply can reach EnsureRestorePoint, so the busy text names the restore point
        // only for a first apply with the option on.
        bool restorePointFirst = desired && !_restorePointDone && Settings.CreateRestorePoint;
        BusyText = restorePointFirst ? Loc.T("Opt_Busy_RestorePoint") : Loc.T("Opt_Busy_Applying");
        IsBusy = true;
        try
        {
            await Task.Run(() =>
            {
                if (desired)
                {
                    EnsureRestorePoint();
                    OptimizerEngine.ApplyItem(item, Settings);
                }
                else
                {
                    OptimizerEngine.RevertItem(item, Settings);
                }
            });
            Persist();

            // The actual state can differ from the intent; reflect it.
            bool? detected = OptimizerEngine.DetectApplied(item);
            if (detected != null && detected.Value != item.IsApplied)
            {
                _suppress = true;
                item.IsApplied = detected.Value;
                _suppress = false;
            }
            RefreshRebootNotice();
        }
        catch (Exception ex)
        {
            _suppress = true;
            // On failure the box goes back to its state before the click, again muted so no
            // opposite operation starts.
            item.IsApplied = !desired;
            _suppress = false;
            MessageBox.Show(Loc.T("Opt_OperationFailed", ex.Message), "AlmeVan",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            IsBusy = false;
            UpdateStatus();
        }
    }

    private async Task RevertAllAsync()
    {
        List<OptimizationItem> applied = _allItems.Where(i => i.IsApplied).ToList();
        // With nothing applied it returns before the busy state is shown.
        if (applied.Count == 0) return;

        BusyText = Loc.T("Opt_Busy_Reverting");
        IsBusy = true;
        try
        {
            await Task.Run(() =>
            {
                foreach (OptimizationItem item in applied)
                    OptimizerEngine.RevertItem(item, Settings);
            });

            _suppress = true;
            // Boxes are cleared only after every revert has returned without throwing.
            foreach (OptimizationItem item in applied) item.IsApplied = false;
            _suppress = false;

            Persist();
            RefreshRebootNotice();
        }
        catch (Exception ex)
        {
            _suppress = true;
            // On failure each box takes the state read back from the system, or, where that cannot
            // be read, whether its Id is still in the saved applied list.
            foreach (OptimizationItem item in applied)
                item.IsApplied = OptimizerEngine.DetectApplied(item) ?? Settings.AppliedItemIds.Contains(item.Id);
            _suppress = false;
            Persist();
            RefreshRebootNotice();
            MessageBox.Show(Loc.T("Opt_OperationFailed", ex.Message), "AlmeVan",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            IsBusy = false;
            UpdateStatus();
        }
    }

    private async Task ClearStandbyAsync()
    {
        BusyText = Loc.T("Opt_Busy_FreeingMemory");
        IsBusy = true;
        try
        {
            await Task.Run(OptimizerEngine.ClearStandby);
        }
        finally
        {
            IsBusy = false;
        }

        // Reached only when ClearStandby completed without throwing.
        MessageBox.Show(Loc.T("Opt_StandbyCleared"), "AlmeVan", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Creates, at most once, the restore point requested by tweaks that
    /// are about to write to the system.
    /// </summary>
    private void EnsureRestorePoint()
    {
        // Called from the worker thread inside ToggleAsync's Task.Run.
        if (_restorePointDone) return;
        if (Settings.CreateRestorePoint)
            OptimizerEngine.CreateRestorePoint("AlmeVan - before optimization");
        _restorePointDone = true;
    }

    private void Persist()
    {
        ManageOptions.SaveAll(false);
    }

    private void RefreshRebootNotice()
    {
        // True while any reboot tweak differs from its starting state; switching a tweak on and
        // then off again clears the notice.
        bool needed = _allItems.Any(i =>
            i.RequiresReboot && _rebootInitial.TryGetValue(i.Id, out bool initial) && initial != i.IsApplied);
        // The change is raised only when the answer flips.
        if (needed != _rebootNeeded)
        {
            _rebootNeeded = needed;
            OnPropertyChanged(nameof(RebootNoticeVisibility));
        }
    }

    private void UpdateStatus()
    {
        int applied = _allItems.Count(i => i.IsApplied);
        // Zero gives the "none" text; otherwise the count is passed into the localized format, for
        // example 3 for three applied items.
        StatusText = applied == 0
            ? Loc.T("Opt_StatusNone")
            : Loc.T("Opt_StatusApplied", applied);
    }
}
