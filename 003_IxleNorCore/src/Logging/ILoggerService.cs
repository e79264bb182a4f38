/*
 * Logging contract with four severity methods, each taking an optional prefix, plus an event that
 * carries string messages to subscribers.
 */
namespace IxleNor.Core.Logging;

public interface ILoggerService
{
    event EventHandler<string> DebugLogEvent;

    void Log(string message, string prefix = "");
    void LogDebug(string message, string prefix = "");
    void LogWarning(string message, string prefix = "");
    void LogError(string message, string prefix = "");
}
