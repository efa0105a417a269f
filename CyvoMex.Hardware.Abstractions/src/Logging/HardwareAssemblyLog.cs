/*
 * Per-component logging front end that looks up a logger by the short name of the assembly
 * containing TComponent. All components of one assembly therefore share a logger and file path.
 * Every level helper funnels into Log.
 */
namespace CyvoMex.Hardware.Abstractions.Logging;

using CyvoMex.Core.Logging;

public static class HardwareAssemblyLog<TComponent>
{
    /// <summary>
    /// Resolved on every access rather than cached.
    /// </summary>
    public static Logger? Logger => HardwareAssemblyLogging.GetLogger(typeof(TComponent).Assembly.GetName().Name);

    public static LogLevel LogLevel
    {
        get => Logger!.LogLevel;
        set => Logger!.LogLevel = value;
    }

    public static void ConfigureFilePath(string? filePath)
    {
        HardwareAssemblyLogging.ConfigureFilePath(typeof(TComponent).Assembly.GetName().Name, filePath);
    }

    public static void Trace(string message)
        => Log(LogLevel.Trace, message);

    public static void Debug(string message)
        => Log(LogLevel.Debug, message);

    public static void Info(string message)
        => Log(LogLevel.Info, message);

    public static void Warn(string message)
        => Log(LogLevel.Warn, message);

    public static void Error(string message)
        => Log(LogLevel.Error, message);

    public static void Error(string message, Exception exception)
        => Log(LogLevel.Error, message, exception);

    public static void Fatal(string message)
        => Log(LogLevel.Fatal, message);

    public static void Log(LogLevel level, string message)
        => Log(level, message, null);

    /// <summary>
    /// Uses a null-conditional call, so messages are dropped silently when no logger is registered
    /// for the assembly.
    /// </summary>
    public static void Log(LogLevel level, string message, Exception? exception)
        => Logger?.Log(level, string.Empty, message, exception);
}
