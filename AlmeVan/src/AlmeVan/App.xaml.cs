/*
 * The program's start. OnStartup makes the settings, logs and export folders and loads the saved
 * options, applies their language, theme and UI scale, builds the DI container and shows the main
 * window. The shared state lives in AlmeVan.Data.App. The program ends through
 * ApplicationService.ShutDownAsync, which the main window's closing starts. Started with
 * --silent-clean (the scheduled tasks) or --clean (the Explorer entry), it cleans without a window
 * and ends.
 */
using System.Windows;
using System.Windows.Data;
using LibreHardwareMonitor.Hardware;
using Microsoft.Extensions.DependencyInjection;
using AlmeVan.Data;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.Services;
using AlmeVan.Data.Theming;
using AlmeVan.Data.ViewModels;
using AlmeVan.Data.Views;

namespace AlmeVan;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        ManageOptions.CheckFolder();
        var options = Data.App.AppData.Options;
        Loc.Instance.CurrentLanguage = options.Language;
        Theme.Apply(options.Theme);
        UiScale.Restore(options.UiScale);
        // NewLogs adds to the session log from any thread under the log's own lock.
        BindingOperations.EnableCollectionSynchronization(Data.App.AppData.NewLog, Data.App.AppData.NewLog);
        var fromExplorer = e.Args.Contains("--clean");
        if (fromExplorer || e.Args.Contains(CleaningSchedule.SilentCleanArgument))
        {
            RunSilentClean(fromExplorer);
            return;
        }

        var services = new ServiceCollection();
        ConfigureServices(services);
        var provider = services.BuildServiceProvider();
        Data.App.ServiceProvider = provider;

        var windows = provider.GetRequiredService<IWindowService>();
        windows.ShowMainWindow();
        provider.GetRequiredService<OverlayService>().Initialize();
        UiScale.ApplyAll();
        if (options.FirstLaunch)
            windows.ShowFirstLaunchWindow();
        _ = provider.GetRequiredService<AppUpdater>().CheckAtStartupAsync();
    }

    /// <summary>
    /// --clean hands the work to the Explorer entry's on-demand task, which runs with the user's
    /// highest rights, and cleans in this process only when that task cannot be started.
    /// </summary>
    private async void RunSilentClean(bool fromExplorer)
    {
        try
        {
            if (!fromExplorer || CleaningSchedule.RunNow(RecycleBinMenu.TaskName) != null)
            {
                var (files, bytes) = await CleanupEngineFiles.RunSilentCleanAsync();
                NewLogs.AddMessage(LogEntry.ActionType.FileClean, $"Silent cleaning: {files} file(s), {CleanupEngineFiles.SetSize(bytes)} removed.");
            }
        }
        catch (Exception ex)
        {
            NewLogs.AddCritical(LogEntry.ActionType.FileClean, "Silent cleaning failed: " + ex.Message);
        }
        ManageOptions.SaveLog();
        Shutdown();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Data.App.ServiceProvider?.GetService<OverlayService>()?.Dispose();
        if (Data.App.ServiceProvider?.GetService<Computer>() is { } computer)
            ComputerGate.CloseIfOpen(computer);
        base.OnExit(e);
    }

    /// <summary>Registers every service, view model and window; one group per area of the program.</summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        // Main window and the services every area uses
        services.AddSingleton<IMainWindowViewModel, MainWindowViewModel>();
        services.AddSingleton<MainWindowView>();

        // Registry and file cleaning
        services.AddSingleton<IRegistryTabViewModel, RegistryTabViewModel>();
        services.AddSingleton<IFileTabViewModel, FileTabViewModel>();

        // Repair, tools, optimizer and their windows
        services.AddSingleton<IWindowService, WindowService>();
        services.AddTransient<IWuHideWindowViewModel, WuHideWindowViewModel>();
        services.AddTransient<WuHideWindowView>();
        services.AddTransient<ITimerResolutionViewModel, TimerResolutionViewModel>();
        services.AddTransient<TimerResolutionView>();
        services.AddTransient<IOEMWindowViewModel, OEMWindowViewModel>();
        services.AddTransient<OEMWindowView>();
        services.AddTransient<IAppX_WindowViewModel, AppX_WindowViewModel>();
        services.AddTransient<AppX_WindowView>();
        services.AddSingleton<IRepairTabViewModel, RepairTabViewModel>();
        services.AddSingleton<IToolsTabViewModel, ToolsTabViewModel>();
        services.AddSingleton<IOptimizerTabViewModel, OptimizerTabViewModel>();

        // Home, monitoring, DPC latency, about, log viewer, first launch and updates
        services.AddSingleton(new Computer { IsCpuEnabled = true, IsGpuEnabled = true, IsMemoryEnabled = true, IsMotherboardEnabled = true });
        services.AddSingleton<Monitoring>();
        services.AddSingleton(_ => new DpcMonitor());
        services.AddSingleton<IApplicationService, ApplicationService>();
        services.AddSingleton<AppUpdater>();
        services.AddSingleton<IHomeTabViewModel, HomeTabViewModel>();
        services.AddSingleton<IMonitoringTabViewModel, MonitoringTabViewModel>();
        services.AddSingleton<IDpcMonitoringTabViewModel, DpcMonitoringTabViewModel>();
        services.AddSingleton<IAboutTabViewModel, AboutTabViewModel>();
        services.AddTransient<ILogViewerViewModel, LogViewerViewModel>();
        services.AddTransient<LogsViewerView>();
        services.AddTransient<IFirstLaunchViewModel, FirstLaunchViewModel>();
        services.AddTransient<FirstLaunchView>();
        services.AddTransient<IUpdateWindowViewModel, UpdateWindowViewModel>();
        services.AddTransient<UpdateWindowView>();

        // VRAM and overlay
        services.AddSingleton<IVramTabViewModel, VramTabViewModel>();
        services.AddSingleton<OverlayService>();
        services.AddSingleton<IOverlayTabViewModel, OverlayTabViewModel>();
    }
}
