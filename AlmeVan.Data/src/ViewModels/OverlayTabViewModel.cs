/*
 * Binds the overlay settings tab: option lists for combo boxes, an on/off switch that mirrors the
 * running overlay service, a registry check for a display warning, and the list of apps the
 * overlay is excluded from. Every change to that list builds a new sorted list, assigns it to the
 * options and saves, then refreshes the last-game suggestion, which is hidden once that game is
 * excluded. Tab changes from the Messenger save the options when another tab is selected and
 * re-read the warning and the last game when this one is.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.Services;

namespace AlmeVan.Data.ViewModels;

public class OverlayTabViewModel : ViewModelBase, IOverlayTabViewModel
{
    public string HeaderImageSource { get; } =
        "pack://application:,,,/AlmeVan;component/Ressources/Monitor3.png";

    public string HeaderText { get; } = "Nav_Overlay";
    /// <summary>
    /// Enum.GetValues returns every member, so a new corner value appears in the list without any
    /// change here.
    /// </summary>
    public Array Corners { get; } = Enum.GetValues(typeof(OverlayCorner));
    public int[] FrametimeRates { get; } = { 10, 30, 60 };
    public int[] GpuPriorities { get; } = { 0, -1, -2, -3, -4, -5, -6, -7 };
    public Array Renderers { get; } = Enum.GetValues(typeof(OverlayRenderer));
    public Array ProcSorts { get; } = Enum.GetValues(typeof(OverlayProcessSort));

    public OverlayTabViewModel()
    {
        // Re-reads the warning and the last game when the tab is opened.
        Messenger.Instance.TabChanged += OnTabChanged;

        AddExcludedAppCommand = new RelayCommand(() => AddExcludedApp(NewExcludedApp));
        BrowseExcludedAppCommand = new RelayCommand(BrowseExcludedApp);
        AddLastGameCommand = new RelayCommand(() => AddExcludedApp(LastGameName));
        RemoveExcludedAppCommand = new RelayCommand(p => RemoveExcludedApp(p as string));
    }

    public Options Options => App.AppData.Options;

    /// <summary>
    /// Read from HKLM on every get, so the view only updates when PropertyChanged is raised for it,
    /// which OnTabChanged does.
    /// </summary>
    public Visibility MpoWarningVisible
    {
        get
        {
            try
            {
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Dwm");
                // Visible only when OverlayTestMode exists as a DWORD equal to 5; a missing key, a
                // value of another type or any read error hides it.
                return key?.GetValue("OverlayTestMode") is int mode && mode == 5
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            catch
            {
                return Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Resolved on each access; null while there is no service provider or no registered
    /// OverlayService.
    /// </summary>
    private static OverlayService? Svc =>
        App.ServiceProvider?.GetService(typeof(OverlayService)) as OverlayService;

    public bool OverlayEnabled
    {
        // Without a service the saved option is shown instead of the live overlay state.
        get => Svc?.IsVisible ?? Options.Overlay.Enabled;
        set
        {
            OverlayService? svc = Svc;
            // Toggle runs only when the requested state differs, so repeating a value never flips
            // it back; PropertyChanged is raised anyway so the box re-reads the real state, e.g.
            // stays off when there is no service.
            if (svc != null && value != svc.IsVisible) svc.Toggle();
            OnPropertyChanged(nameof(OverlayEnabled));
        }
    }

    public ICommand AddExcludedAppCommand { get; }
    public ICommand BrowseExcludedAppCommand { get; }
    public ICommand AddLastGameCommand { get; }
    public ICommand RemoveExcludedAppCommand { get; }

    private string _newExcludedApp = string.Empty;

    public string NewExcludedApp
    {
        get => _newExcludedApp;
        set => SetProperty(ref _newExcludedApp, value);
    }

    public string? LastGameName
    {
        get
        {
            string? app = Svc?.LastGameName;
            // Null when there is no service, no last game, or that game is already excluded, which
            // hides the add-last-game button.
            return app != null && !Options.Overlay.IsExcluded(app) ? app : null;
        }
    }

    public Visibility LastGameVisible => LastGameName != null ? Visibility.Visible : Visibility.Collapsed;

    private void AddExcludedApp(string? raw)
    {
        // A null result from NormalizeAppName rejects the entry; the text box is cleared in every
        // case.
        string? app = OverlaySettings.NormalizeAppName(raw);
        NewExcludedApp = string.Empty;
        if (app == null || Options.Overlay.IsExcluded(app)) return;

        // A fresh list is built and assigned rather than added to in place, and it is kept sorted
        // case-insensitively.
        var list = new List<string>(Options.Overlay.ExcludedApps) { app };
        list.Sort(StringComparer.OrdinalIgnoreCase);
        Options.Overlay.ExcludedApps = list;
        ExcludedAppsChanged();
    }

    private void RemoveExcludedApp(string? name)
    {
        if (name == null) return;
        var list = new List<string>(Options.Overlay.ExcludedApps);
        // Removes every case-insensitive match, so "Game.exe" also drops "game.exe"; a name not in
        // the list leaves it unchanged but still saves.
        list.RemoveAll(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
        Options.Overlay.ExcludedApps = list;
        ExcludedAppsChanged();
    }

    private void BrowseExcludedApp()
    {
        var dlg = new OpenFileDialog
        {
            Title = Loc.T("Ov_Excluded"),
            Filter = Loc.T("Ov_ExcludedFilter") + " (*.exe)|*.exe",
            CheckFileExists = true,
        };
        // Only a confirmed dialog adds, and the full path goes through the same normalizing as a
        // typed name.
        if (dlg.ShowDialog(Application.Current.MainWindow) == true)
            AddExcludedApp(dlg.FileName);
    }

    private void ExcludedAppsChanged()
    {
        OnPropertyChanged(nameof(LastGameName));
        OnPropertyChanged(nameof(LastGameVisible));
        ManageOptions.SaveAll(false);
    }

    private void OnTabChanged(object? selectedTab)
    {
        // The options are saved when the tab is left.
        if (selectedTab is not OverlayTabViewModel)
        {
            ManageOptions.SaveAll(false);
            return;
        }

        OnPropertyChanged(nameof(MpoWarningVisible));
        OnPropertyChanged(nameof(LastGameName));
        OnPropertyChanged(nameof(LastGameVisible));
    }
}
