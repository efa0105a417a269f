/*
 * The state the whole program shares, reached as App.AppData, and the DI container, reached as
 * App.ServiceProvider, from every AlmeVan.Data namespace. It is kept apart from the WPF Application
 * (AlmeVan.App in App.xaml), which fills it at start-up, so the code that reads it needs no WPF.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using AlmeVan.Data.Models;

namespace AlmeVan.Data;

public static class App
{
    public static AppData AppData { get; } = new();

    /// <summary>Set by the start once every service is registered.</summary>
    public static IServiceProvider? ServiceProvider { get; set; }
}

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
    public string RegError { get; set; } = string.Empty;
    public string RegDel { get; set; } = string.Empty;
}
