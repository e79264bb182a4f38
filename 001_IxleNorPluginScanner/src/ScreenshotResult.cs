/*
 * Possible outcomes of a single screenshot attempt.
 */
namespace IxleNor.PluginScanner;

public enum ScreenshotResult
{
    Success,
    Cancelled,
    Failed,
    NotInstalled
}
