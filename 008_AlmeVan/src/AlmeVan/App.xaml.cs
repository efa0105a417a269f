/*
 * The program's start. OnStartup makes the settings, logs and export folders and loads the saved
 * options, applies their language, theme and UI scale, builds the DI container and shows the main
 * window. AppData holds the state that the whole program shares. The program ends through
 * ApplicationService.ShutDownAsync, which the main window's closing starts.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using AlmeVan.Data;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;
using AlmeVan.Data.Theming;
using AlmeVan.Data.Views;

namespace AlmeVan;

public partial class App : Application
{
    public static AppData AppData { get; } = new();

    public static IServiceProvider? ServiceProvider { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        ManageOptions.CheckFolder();
        Loc.Instance.CurrentLanguage = AppData.Options.Language;
        Theme.Apply(AppData.Options.Theme);
        UiScale.Restore(AppData.Options.UiScale);

        var services = new ServiceCollection();
        ConfigureServices(services);
        ServiceProvider = services.BuildServiceProvider();

        ServiceProvider.GetRequiredService<IWindowService>().ShowMainWindow();
        UiScale.ApplyAll();
    }

    /// <summary>Registers every service, view model and window; one group per area of the program.</summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        // Main window and the services every area uses
        services.AddSingleton<MainWindowView>();

        // Registry and file cleaning

        // Repair, tools, optimizer and their windows

        // Home, monitoring, DPC latency, about, log viewer, first launch and updates

        // VRAM and overlay
        services.AddSingleton<IVramTabViewModel, AlmeVan.Data.ViewModels.VramTabViewModel>();
    }
}

/// <summary>The state the whole program shares, reached through App.AppData.</summary>
public class AppData
{
    public Options Options { get; set; } = new();
    public SysInfo SysInfo { get; set; } = new();
    public ObservableCollection<Drives> DriveCollection { get; } = [];
    public ObservableCollection<LogEntry> NewLog { get; } = [];
    public string Version { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? string.Empty;
    /// <summary>The system drive's root, e.g. "C:\".</summary>
    public string MainDrive { get; } = Path.GetPathRoot(Environment.SystemDirectory) ?? string.Empty;
    public bool AppClose { get; set; }
    public bool BlockEvent { get; set; }
    public bool InitialGlobalTimerChecked { get; set; }
    public bool AppUpdate { get; set; }
    public string RegError { get; set; } = string.Empty;
    public string RegDel { get; set; } = string.Empty;
}
