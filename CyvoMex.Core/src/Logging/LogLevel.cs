/*
 * Severities in rising order; Logger drops entries below its set level.
 */
namespace CyvoMex.Core.Logging;

public enum LogLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
}
