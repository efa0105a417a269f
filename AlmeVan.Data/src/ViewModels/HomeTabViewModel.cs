/*
 * Home tab view model that fills in system and drive information and a list of performance status
 * items when it is built, and offers a manual update check. Options, SysInfo and DriveInfo read
 * and write the shared App.AppData, so changes made here are seen by every other view model that
 * uses it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels;

public class HomeTabViewModel : ViewModelBase, IHomeTabViewModel
{
    private readonly AppUpdater _updater;

    public string HeaderImageSource { get; } = "pack://application:,,,/AlmeVan;component/Ressources/Home_Button.png";
    public string HeaderText { get; } = "Nav_Home";

    public ObservableCollection<SystemStatusItem> PerfStatus { get; } =
        new ObservableCollection<SystemStatusItem>();

    public HomeTabViewModel(AppUpdater updater)
    {
        _updater = updater;
        CheckUpdateCommand = new RelayCommand(ExecuteCheckUpdateCommandAsync);
        InitializeCommand = new RelayCommand(InitializeAsync);
        // Loading starts as soon as the tab is built, and the constructor does not wait for it to
        // finish.
        InitializeCommand.Execute(null);
    }

    public ICommand CheckUpdateCommand { get; }
    public ICommand InitializeCommand { get; }

    public Options? Options
    {
        get => App.AppData.Options;
        set
        {
            App.AppData.Options = value;
            OnPropertyChanged();
        }
    }

    public SysInfo? SysInfo
    {
        get => App.AppData.SysInfo;
        set
        {
            App.AppData.SysInfo = value;
            OnPropertyChanged();
        }
    }

    public static ObservableCollection<Drives>? DriveInfo => App.AppData.DriveCollection;

    private async Task ExecuteCheckUpdateCommandAsync() => await _updater.CheckManuallyAsync();
    private async Task InitializeAsync()
    {
        await SystemInfo.GetAllInfoAsync();
        // GetStatus runs on a pool thread; its items are copied into PerfStatus only after the
        // await.
        List<SystemStatusItem> perfStatus = await Task.Run(SystemStatusReader.GetStatus);
        // Clearing first means a repeated run replaces the list instead of appending duplicates.
        PerfStatus.Clear();
        foreach (SystemStatusItem item in perfStatus) PerfStatus.Add(item);
    }
}
