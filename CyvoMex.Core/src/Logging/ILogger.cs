/*
 * Contract for writing one message at a severity, tagged with its source.
 */
namespace CyvoMex.Core.Logging;

public interface ILogger
{
    void Log(LogLevel level, string source, string message);
}
