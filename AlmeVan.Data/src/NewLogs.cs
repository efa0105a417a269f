/*
 * Adds entries to the session log (App.AppData.NewLog), which the log viewer shows and ManageOptions
 * saves. Each entry carries its severity, the current time, the action it belongs to and its
 * message lines.
 */
using System.Collections.Generic;
using AlmeVan.Data.Models;

namespace AlmeVan.Data;

public static class NewLogs
{
    public static void AddMessage(LogEntry.ActionType action, string message) =>
        Add(LogEntry.LogType.Info, action, [message]);

    public static void AddWarning(LogEntry.ActionType action, string message) =>
        Add(LogEntry.LogType.Warning, action, [message]);

    public static void AddCritical(LogEntry.ActionType action, string message) =>
        Add(LogEntry.LogType.Critical, action, [message]);

    public static void AddMessages(LogEntry.ActionType action, List<string> messages) =>
        Add(LogEntry.LogType.Info, action, messages);

    public static void AddWarnings(LogEntry.ActionType action, List<string> messages) =>
        Add(LogEntry.LogType.Warning, action, messages);

    private static void Add(LogEntry.LogType type, LogEntry.ActionType action, List<string> messages)
    {
        var entry = new LogEntry { Log_Type = type, Time = DateTime.Now, Action_Type = action, Message = messages };
        // Entries come from worker threads too; the start lets WPF bind the log under this same lock.
        lock (App.AppData.NewLog) App.AppData.NewLog.Add(entry);
    }
}
