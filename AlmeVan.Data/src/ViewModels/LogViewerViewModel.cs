/*
 * Log viewer window model that lists the .log files in the application's logs folder and keeps the
 * list in step through a FileSystemWatcher. It loads the selected file as JSON into LoadedLogs,
 * while CurrentLogs exposes the live in-memory log and asks the window service to scroll when new
 * entries arrive. Changing MaxLogFiles saves the options, prunes old logs and rescans the folder.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlmeVan.Data.Interfaces;
using AlmeVan.Data.Localization;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels;

public class LogViewerViewModel : ViewModelBase, ILogViewerViewModel
{
    /// <summary>
    /// Entry in the log-limit picker. Count is the limit, and Label is localized text that raises a
    /// change notification whenever the current language changes, so bound text updates without
    /// rebuilding the list.
    /// </summary>
    public sealed class MaxLogChoice : INotifyPropertyChanged
    {
        private readonly string _key;
        private readonly object[] _args;

        public MaxLogChoice(int count, string key, params object[] args)
        {
            Count = count;
            _key = key;
            _args = args;
            PropertyChangedEventManager.AddHandler(Loc.Instance, (_, e) =>
            {
                if (e.PropertyName == nameof(Loc.CurrentLanguage))
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Label)));
            }, string.Empty);
        }

        public int Count { get; }
        public string Label => Loc.T(_key, _args);
        public event PropertyChangedEventHandler? PropertyChanged;
    }

    private readonly object _syncLockLogsFolder = new();
    private readonly object _syncLockLoadedLogs = new();
    private readonly IWindowService _windowService;
    /// <summary>
    /// Ends with a directory separator, so ChangeLogView can append a file name with plain string
    /// concatenation.
    /// </summary>
    private readonly string _path = Path.Combine(AppContext.BaseDirectory, "logs" + Path.DirectorySeparatorChar);

    private ObservableCollection<LogEntry>? _loadLogs;
    private string? _selectedLog;

    public LogViewerViewModel(IWindowService windowService)
    {
        _windowService = windowService;
        LogsFolder = [];
        LoadedLogs = [];
        // The watcher raises its events on pool threads.
        System.Windows.Data.BindingOperations.EnableCollectionSynchronization(LogsFolder, _syncLockLogsFolder);
        SearchLogs();
        Directory.CreateDirectory(_path);
        Watch = new FileSystemWatcher(_path, "*.log");
        Watch.Created += FileChanged;
        Watch.Changed += FileChanged;
        Watch.Renamed += FileRenamed;
        Watch.Deleted += FileChanged;
        Watch.EnableRaisingEvents = true;
        CurrentLogs!.CollectionChanged += OnCollectionChanged;
        Messenger.Instance.AppClosing += OnCloseWindow;
        CloseWindowCommand = new RelayCommand(OnCloseWindow);
        MaximizeCommand = new RelayCommand(window =>
        {
            if (window is Window w)
                w.WindowState = w.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        });
    }

    public FileSystemWatcher Watch { get; }

    public ObservableCollection<LogEntry> LoadedLogs
    {
        get => _loadLogs!;
        set
        {
            _loadLogs = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<string>? LogsFolder { get; set; }

    public static ObservableCollection<LogEntry>? CurrentLogs => App.AppData.NewLog;

    public ScrollViewer? CurrentScroll { get; set; }

    public string? SelectedLog
    {
        get => _selectedLog;
        set
        {
            _selectedLog = value;
            OnPropertyChanged();
            // Every assignment reloads the view, including null, which just empties LoadedLogs.
            ChangeLogView();
        }
    }

    /// <summary>
    /// Depth-first search of the visual tree that returns the first descendant of type T, checking
    /// each child before its descendants; returns null when there is none.
    /// </summary>
    public static T? FindVisualChild<T>(DependencyObject? parent) where T : DependencyObject
    {
        var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent!);
        for (var i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T typedChild) return typedChild;
            var result = FindVisualChild<T>(child);
            if (result != null) return result;
        }
        return null;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Scrollen nur bei neuen Log-Eintraegen
        if (e.Action != NotifyCollectionChangedAction.Add) return;
        _windowService.LogScroll(this);
    }

    /// <summary>
    /// Values come from MaxLogChoices, where -1 is paired with the unlimited label. The setter
    /// saves the options first, then prunes log files, then rescans the folder; setting the current
    /// value again does nothing.
    /// </summary>
    public int MaxLogFiles
    {
        get => App.AppData.Options!.MaxLogFiles;
        set
        {
            if (App.AppData.Options!.MaxLogFiles == value) return;
            App.AppData.Options.MaxLogFiles = value;
            OnPropertyChanged();
            ManageOptions.SaveAll(false);
            ManageOptions.PruneLogs();
            SearchLogs();
        }
    }

    public IReadOnlyList<MaxLogChoice> MaxLogChoices { get; } =
    [
        new(50, "Log_Limit_50"), new(100, "Log_Limit_100"), new(200, "Log_Limit_200"),
        new(-1, "Log_Limit_Unlimited")
    ];

    private void OnCloseWindow()
    {
        // Unsubscribes from the shared messenger and the shared live log, which outlive this
        // window and would otherwise keep calling into it.
        Messenger.Instance.AppClosing -= OnCloseWindow;
        CurrentLogs!.CollectionChanged -= OnCollectionChanged;
        // FS-Handler vor dem Dispose abmelden
        Watch.Created -= FileChanged;
        Watch.Changed -= FileChanged;
        Watch.Renamed -= FileRenamed;
        Watch.Deleted -= FileChanged;
        Watch.Dispose();
        _windowService.CloseWindow(this);
    }

    private void FileRenamed(object sender, RenamedEventArgs e)
    {
        // If the old name is listed, it is replaced in place so it keeps its position; otherwise
        // the new name is added unless it is already present. Example: renaming a.log to b.log
        // turns the a.log entry into b.log.
        if (LogsFolder!.Contains(e.OldName)) //wenn schon vorhanden
        {
            int index = LogsFolder.IndexOf(e.OldName!);
            LogsFolder[index] = e.Name!;
        }
        else
        {
            if (!LogsFolder.Contains(e.Name!)) LogsFolder.Add(e.Name!);
        }
    }

    private void FileChanged(object sender, FileSystemEventArgs e)
    {
        // A deleted file leaves the list, and if it was selected the selection is cleared first so
        // the view empties. Created and changed events add the name only if it is missing.
        if (e.ChangeType == WatcherChangeTypes.Deleted)
        {
            if (LogsFolder!.Contains(e.Name!)) //wenn schon vorhanden
            {
                if (SelectedLog == e.Name) SelectedLog = null;
                LogsFolder.Remove(e.Name!);
            }
        }
        else
        {
            if (!LogsFolder!.Contains(e.Name!)) LogsFolder.Add(e.Name!);
        }
    }

    private async void ChangeLogView()
    {
        if (SelectedLog == null)
        {
            LoadedLogs = new ObservableCollection<LogEntry>();
            return;
        }

        string folder = _path + SelectedLog;
        LoadedLogs = new ObservableCollection<LogEntry>();
        try
        {
            // Log-Datei im Hintergrund lesen/parsen, sonst friert die UI bei grossen Logs ein
            ObservableCollection<LogEntry>? loaded = await Task.Run(() =>
                JsonSerializer.Deserialize<ObservableCollection<LogEntry>>(File.ReadAllText(folder)) ?? []);
            // Drops the result if the selection changed during the read. Example: pick a.log, then
            // b.log quickly; a.log's result arrives while SelectedLog is b.log and is discarded.
            if (SelectedLog != null && folder == _path + SelectedLog)
                LoadedLogs = loaded;
        }
        catch (Exception)
        {
            // Missing, locked and non-JSON files all end up here and show a single entry with this
            // message.
            LoadedLogs = new ObservableCollection<LogEntry>
            {
                new() { Message = ["Selected Log file not supported"] }
            };
        }
    }

    private void SearchLogs()
    {
        try
        {
            string folderPath = Path.Combine(AppContext.BaseDirectory, "logs");
            // Only top-level *.log files are considered, and names are only ever added here, so
            // removals depend on the watcher. Any failure, such as a missing folder, leaves the
            // list unchanged.
            string[] fileEntries = Directory.EnumerateFiles(folderPath, "*.log", SearchOption.TopDirectoryOnly).ToArray();
            foreach (string file in fileEntries)
            {
                if (!LogsFolder!.Contains(Path.GetFileName(file))) LogsFolder.Add(Path.GetFileName(file));
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public ICommand CloseWindowCommand { get; }
    public ICommand MaximizeCommand { get; }
}
