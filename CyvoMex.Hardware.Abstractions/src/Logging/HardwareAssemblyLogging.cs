/*
 * Holds one Logger per assembly short name, created on first use. A logger writes nothing until
 * ConfigureFilePath gives it a file; a null or blank path turns it off again.
 */
using System.Collections.Concurrent;
using CyvoMex.Core.Logging;

namespace CyvoMex.Hardware.Abstractions.Logging;

public static class HardwareAssemblyLogging
{
    private static readonly ConcurrentDictionary<string, Logger> s_loggers = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The assembly's logger, or null for a blank name.
    /// </summary>
    public static Logger? GetLogger(string? assemblyName)
    {
        if (string.IsNullOrWhiteSpace(assemblyName))
            return null;

        return s_loggers.GetOrAdd(assemblyName, _ => new Logger());
    }

    public static void ConfigureFilePath(string? assemblyName, string? filePath)
    {
        Logger? logger = GetLogger(assemblyName);
        if (logger != null)
            logger.FilePath = string.IsNullOrWhiteSpace(filePath) ? null : filePath;
    }
}
