/*
 * Keeps the settings and logs beside the executable. CheckFolder creates the settings, logs and
 * Monitoring Export folders and loads settings\options.cfg into App.AppData.Options when that file
 * exists. SaveAll and SaveLog serialize the options and the session log (App.AppData.NewLog) as
 * JSON, each log going to a new timestamped *_AlmeVan.log file. PruneLogs then trims the logs
 * folder to Options.MaxLogFiles. I/O failures are reported through NewLogs.AddWarning rather than
 * thrown, except in SaveLog and PruneLogs, which drop them silently.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using AlmeVan.Data.Models;

namespace AlmeVan.Data;

public class ManageOptions
{
    /// <summary>
    /// Shared by every write here; null properties are left out of the file, so on load those
    /// properties keep whatever value the Options type initializes them to.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOption = new JsonSerializerOptions
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    public static void CheckFolder()
    {
        const string settings = "settings";
        const string logs = "logs";
        const string export = "Monitoring Export";
        const string opFile = "options.cfg";
        var setPath = Path.Combine(AppContext.BaseDirectory, settings);
        var logPath = Path.Combine(AppContext.BaseDirectory, logs);
        var expPath = Path.Combine(AppContext.BaseDirectory, export);
        var opfPath = Path.Combine(setPath, opFile);

        // Only IOException is caught, so other failures, such as denied access, reach the caller.
        foreach (var p in new[] { setPath, logPath, expPath })
        {
            if (Directory.Exists(p)) continue;
            try
            {
                Directory.CreateDirectory(p);
            }
            catch (IOException ex)
            {
                NewLogs.AddWarning(Models.LogEntry.ActionType.IO, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // Without an options file, the options already held in App.AppData stay in place.
        if (File.Exists(opfPath)) LoadOptions();
    }

    public static void JsonExport(HardwareData info)
    {
        try
        {
            var itemToWrite = JsonSerializer.Serialize(info, JsonOption);
            // Overwrites whatever is at the configured export path; a bad path is logged as a
            // warning.
            File.WriteAllText(App.AppData.Options.Monitoring.ExportPath, itemToWrite);
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(Models.LogEntry.ActionType.IO, ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }

    public static void SaveAll(bool all = true)
    {
        const string settings = "settings";
        const string logs = "logs";
        const string opFile = "options.cfg";
        const string baseDir = "_AlmeVan.log";
        var setPath = Path.Combine(AppContext.BaseDirectory, settings);
        var logPath = Path.Combine(AppContext.BaseDirectory, logs);
        var opfPath = Path.Combine(setPath, opFile);
        // The name ends in _AlmeVan.log, the pattern PruneLogs matches; two saves within the same
        // second share a name, and the later one replaces the earlier.
        var fnames = Path.Combine(logPath, DateTime.Now.ToString("yyyy -MM-dd__HH-mm-ss")) + baseDir;

        try
        {
            var itemToWrite = JsonSerializer.Serialize(App.AppData.Options, JsonOption);
            File.WriteAllText(opfPath, itemToWrite);
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(Models.LogEntry.ActionType.IO, ex.Message + Environment.NewLine + ex.StackTrace);
        }

        // With all set to false, only the options are written; the session log and pruning are
        // skipped.
        if (!all) return;
        try
        {
            var itemToWrite = JsonSerializer.Serialize(App.AppData.NewLog, JsonOption);
            File.WriteAllText(fnames, itemToWrite);
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(Models.LogEntry.ActionType.IO, ex.Message + Environment.NewLine + ex.StackTrace);
        }
        // Pruning runs after the new log is written, so that file counts toward the limit.
        PruneLogs();
    }

    public static void SaveLog()
    {
        const string logs = "logs";
        const string baseDir = "_AlmeVan.log";
        var logPath = Path.Combine(AppContext.BaseDirectory, logs);
        var fnames = Path.Combine(logPath, DateTime.Now.ToString("yyyy -MM-dd__HH-mm-ss")) + baseDir;

        try
        {
            var itemToWrite = JsonSerializer.Serialize(App.AppData.NewLog, JsonOption);
            File.WriteAllText(fnames, itemToWrite);
        }
        catch (Exception)
        {
        }

        PruneLogs();
    }

    /// <summary>Deletes the oldest session logs so the logs folder keeps at most MaxLogFiles files.</summary>
    public static void PruneLogs()
    {
        var keep = App.AppData.Options.MaxLogFiles;
        // A limit of zero or less turns pruning off.
        if (keep <= 0) return;
        try
        {
            var dir = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "logs"));
            if (!dir.Exists) return;
            var files = dir.GetFiles("*_AlmeVan.log");
            // Example: with MaxLogFiles 10 and 12 matching files, the 10 newest by last write time
            // stay and the other 2 are deleted; a file that can't be deleted is left without
            // stopping the rest.
            if (files.Length <= keep) return;
            // Newest first; everything past "keep" is deleted.
            foreach (var file in files.OrderByDescending(f => f.LastWriteTimeUtc).Skip(keep))
            {
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private static void LoadOptions()
    {
        const string settings = "settings";
        const string opFile = "options.cfg";
        var setPath = Path.Combine(AppContext.BaseDirectory, settings);
        var opfPath = Path.Combine(setPath, opFile);
        try
        {
            var itemToRead = File.ReadAllText(opfPath);
            // Read with the default serializer options, so property names are matched
            // case-sensitively; SaveAll writes them with JsonOption, which keeps the declared
            // names, so they round-trip.
            var result = JsonSerializer.Deserialize<Options>(itemToRead);
            App.AppData.Options = result;
        }
        catch (Exception ex)
        {
            NewLogs.AddWarning(Models.LogEntry.ActionType.IO, ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
