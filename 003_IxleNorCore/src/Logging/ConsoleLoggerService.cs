/*
 * Writes each log message as one line to standard output, starting with the caller's prefix in
 * brackets and, for debug, warning and error, a level tag; handlers added to the debug event are
 * discarded.
 */
namespace IxleNor.Core.Logging;

/// <summary>
/// Logger service wrapper around <see cref="System.Console"/>.
/// </summary>
public class ConsoleLoggerService : ILoggerService {
    /// <summary>This logger never raises <see cref="DebugLogEvent"/>.</summary>
    public event EventHandler<string>? DebugLogEvent {
        add { }
        remove { }
    }

    /// <summary>
    /// With the default empty prefix the line still opens with "[]", e.g. "[] started".
    /// </summary>
    public void Log(string message, string prefix = "") {
        Console.WriteLine($"[{prefix}] {message}");
    }

    public void LogDebug(string message, string prefix = "") {
        Console.WriteLine($"[{prefix}][DBG] {message}");
    }

    public void LogWarning(string message, string prefix = "") {
        Console.WriteLine($"[{prefix}][WRN] {message}");
    }

    public void LogError(string message, string prefix = "") {
        Console.WriteLine($"[{prefix}][ERR] {message}");
    }
}
