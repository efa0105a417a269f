using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using AlmeVan.Data.Models;

namespace AlmeVan.Data;

public class ManageOptions
{
    public static readonly JsonSerializerOptions JsonOption = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    public static void CheckFolder()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "settings");
        string log = Path.Combine(AppContext.BaseDirectory, "logs");
        string exp = Path.Combine(AppContext.BaseDirectory, "Monitoring Export");

        string[] paths = [dir, log,exp];

        foreach (string p in paths)
        {
            if (!Directory.Exists(p))
            {
                // Only IOException is caught here; other exceptions from CreateDirectory propagate
                // to the caller.
                try
                {
                    Directory.CreateDirectory(p);
                }
                catch (IOException e)
                {
                    NewLogs.AddWarning(LogEntry.ActionType.IO, e.Message + Environment.NewLine + e.StackTrace);
                }
            }
        }

        // Options are loaded only after the settings folder has been created; without an
        // options.cfg the in-memory defaults stay in place.
        if (File.Exists(Path.Combine(dir, "options.cfg")))
        {
            LoadOptions();
        }
    }


    public static void JsonExport(HardwareData info)
    {
        try
        {
            string json = JsonSerializer.Serialize(info, JsonOption);

            // The export path comes from user options; a failed write is logged as a warning
            // rather than thrown.
            File.WriteAllText(App.AppData.Options.Monitoring.ExportPath, json);
        }
        catch (Exception e)
        {
            NewLogs.AddWarning(LogEntry.ActionType.IO, e.Message + Environment.NewLine + e.StackTrace);
        }
    }

    public static void SaveAll(bool all = true)
    {
        string settings_file = Path.Combine(AppContext.BaseDirectory, "settings", "options.cfg");
        // The format string contains a space after "yyyy", so names look like "2024
        // -05-01__13-45-09_AlmeVan.log"; the timestamp has one-second resolution, so two saves in
        // the same second write to the same file.
        string log_file = $"{Path.Combine(AppContext.BaseDirectory, "logs", DateTime.Now.ToString("yyyy -MM-dd__HH-mm-ss"))}_AlmeVan.log";

        try
        {
            string json = JsonSerializer.Serialize(App.AppData.Options, JsonOption);
            File.WriteAllText(settings_file, json);
        }
        catch (Exception e)
        {
            NewLogs.AddWarning(LogEntry.ActionType.IO, e.Message + Environment.NewLine + e.StackTrace);
        }

        // With all false only the options file is written; no session log is saved and no pruning
        // happens.
        if (!all)
            return;

        try
        {
            string json = JsonSerializer.Serialize(App.AppData.NewLog, JsonOption);
            File.WriteAllText(log_file, json);
        }
        catch (Exception e)
        {
            NewLogs.AddWarning(LogEntry.ActionType.IO, e.Message + Environment.NewLine + e.StackTrace);
        }

        PruneLogs();
    }

    public static void SaveLog()
    {
        string log_file = $"{Path.Combine(AppContext.BaseDirectory, "logs", DateTime.Now.ToString("yyyy -MM-dd__HH-mm-ss"))}_AlmeVan.log";

        try
        {
            string json = JsonSerializer.Serialize(App.AppData.NewLog, JsonOption);
            File.WriteAllText(log_file, json);
        }
        catch (Exception)
        {
        }
        
        PruneLogs();
    }

    /// <summary>
    /// Deletes the oldest <c>*_AlmeVan.log</c> files in the <c>logs</c> folder until only the
    /// configured retention limit (<see cref="Options.MaxLogFiles"/>) remains. A limit of 0
    /// (or less) disables pruning entirely.
    /// </summary>
    public static void PruneLogs()
    {
        int max = App.AppData.Options.MaxLogFiles;
        if (max <= 0)
            return;

        try
        {
            DirectoryInfo log_dir = new(Path.Combine(AppContext.BaseDirectory, "logs"));

            if (!log_dir.Exists)
                return;

            FileInfo[] files = log_dir.GetFiles("*_AlmeVan.log");
            // PruneLogs matches only "*_AlmeVan.log", so other files in logs are never counted or
            // deleted. Example: with max 10 and 12 logs, the two oldest by last write time are
            // removed.
            if (files.Length <= max)
                return;

            // Newest first; drop everything beyond the retention limit.
            foreach (FileInfo f in files.OrderByDescending(f => f.LastWriteTimeUtc).Skip(max))
            {
                try
                {
                    f.Delete();
                }
                catch (Exception)
                {
                    // A single locked/undeletable file must not abort the rest of pruning.
                }
            }
        }
        catch (Exception)
        {
            // Pruning is best-effort; a failure here should never affect the caller.
        }
    }

    private static void LoadOptions()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "settings", "options.cfg");
        try
        {
            string json = File.ReadAllText(file);
            
            // Deserialize can return null for a file holding the JSON literal null, which would
            // replace Options with null; on a parse or read failure Options keeps its current
            // value.
            App.AppData.Options = JsonSerializer.Deserialize<Options>(json);
        }

        catch (Exception e)
        {
            NewLogs.AddWarning(LogEntry.ActionType.IO, e.Message + Environment.NewLine + e.StackTrace);
        }

    }
}
