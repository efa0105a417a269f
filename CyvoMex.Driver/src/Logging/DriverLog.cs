/*
 * The driver assembly's log: one file logger that stays silent until a file path is configured,
 * and then writes every entry from trace level up. Failed control requests are written at warning
 * level with their full record.
 */
using CyvoMex.Core.Logging;
using CyvoMex.Driver.Models;

namespace CyvoMex.Driver.Logging
{
    public static class DriverLog
    {
        private const string Source = "CyvoMex.Driver";
        private static readonly Logger s_logger = new() { LogLevel = LogLevel.Trace };

        public static void ConfigureFilePath(string? filePath) => s_logger.FilePath = filePath;

        public static void LogIoctlFailure(DriverIoctlFailure failure) => Warn(failure.ToString());

        public static void Trace(string message) => s_logger.Log(LogLevel.Trace, Source, message);

        public static void Warn(string message) => s_logger.Log(LogLevel.Warn, Source, message);

        public static void Error(string message, Exception exception) =>
            s_logger.Log(LogLevel.Error, Source, message, exception);
    }
}
