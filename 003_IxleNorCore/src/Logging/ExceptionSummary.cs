namespace IxleNor.Core.Logging;

/// <summary>
/// Reduces an exception to a single log line.
/// </summary>
public static class ExceptionSummary {
    /// <summary>
    /// Names the whole exception chain, outermost first, as <c>Type: message</c> segments joined by
    /// <c> → </c>. Each message is scrubbed through <see cref="LoggablePath.Scrub(string)"/>.
    /// </summary>
    public static string Of(Exception ex) {
        List<string> segments = [];
        // Follows only InnerException, so for an AggregateException just its first inner exception
        // joins the chain.
        for (Exception? current = ex; current is not null; current = current.InnerException) {
            segments.Add($"{current.GetType().Name}: {LoggablePath.Scrub(current.Message)}");
        }

        // Segments are empty only when a null exception slipped past the signature; the
        // placeholder keeps the log line readable.
        return segments.Count > 0 ? string.Join(" → ", segments) : "(no exception object)";
    }
}
