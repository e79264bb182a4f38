namespace IxleNor.Runtime.Daw;

/// <summary>
/// Puts a DAW-side script into a DAW's folder under Documents. A DAW whose folder the system
/// withholds is recorded as refused rather than failed, to be tried again later.
/// </summary>
public interface IDocumentsScriptInstaller {
    IReadOnlyList<string> RefusedDaws { get; }
    bool IsRefused { get; }
    bool EnsureInstalled(Action<string>? log = null);
    bool RetryRefused(Action<string>? log = null);
}
