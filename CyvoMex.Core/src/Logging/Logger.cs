using System.Globalization;
using CyvoMex.Core.Extensions;

namespace CyvoMex.Core.Logging;

/// <summary>
/// Appends log lines to a text file. It is enabled while a file path is set, and writes the
/// entries at or above LogLevel.
/// </summary>
public sealed class Logger : ILogger
{
    private readonly object _syncRoot = new();

    public string? FilePath { get; set; }

    public bool IsEnabled => !string.IsNullOrWhiteSpace(FilePath);

    public LogLevel LogLevel { get; set; } = LogLevel.Info;

    public void Log(LogLevel level, string source, string message)
        => Log(level, source, message, null);

    /// <summary>
    /// Writes one line "time [LEVEL] source: message", followed by the exception's text when one
    /// is given. A file that cannot be written drops the entry rather than failing the caller.
    /// </summary>
    public void Log(LogLevel level, string source, string message, Exception? exception)
    {
        string? filePath = FilePath;
        if (string.IsNullOrWhiteSpace(filePath) || level < LogLevel)
            return;

        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
            + " [" + level.ToString().ToUpperInvariant() + "] "
            + (string.IsNullOrEmpty(source) ? string.Empty : source + ": ")
            + message + Environment.NewLine
            + (exception == null ? string.Empty : exception.FullExceptionString() + Environment.NewLine);

        lock (_syncRoot)
        {
            try
            {
                string? directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);

                File.AppendAllText(filePath, line);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
