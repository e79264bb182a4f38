/*
 * Describes the outcome of writing a plugin setup file, and its factory methods fix which fields
 * are set for each outcome. Callers read the derived flags rather than comparing Status
 * themselves.
 */
using IxleNor.Core.Plugins;

namespace IxleNor.Runtime.Plugins
{
    public readonly record struct PluginSetupWriteResult(
        ConfigurationFileStatus Status,
        string Path,
        string? Content,
        string? BackupPath,
        string? Message)
    {
        /// <summary>
        /// Both Written and AlreadyCurrent count as success; Wrote tells them apart, because only
        /// Written carries Content.
        /// </summary>
        public bool Success => Status == ConfigurationFileStatus.Created;
        public bool Wrote => Content is not null;
        public bool NeedsConsent => Status == ConfigurationFileStatus.AwaitingConsent;

        public static PluginSetupWriteResult Written(string path, string content, string backupPath) =>
            new(ConfigurationFileStatus.Created, path, content, backupPath, null);

        public static PluginSetupWriteResult AlreadyCurrent(string path) =>
            new(ConfigurationFileStatus.Created, path, null, null, null);

        public static PluginSetupWriteResult ConsentRequired(string path, string reason) =>
            new(ConfigurationFileStatus.AwaitingConsent, path, null, null, reason);

        public static PluginSetupWriteResult Failed(string path, string message) =>
            new(ConfigurationFileStatus.Failed, path, null, null, message);

        /// <summary>
        /// No target path exists here, so Path is empty and the status is Failed.
        /// </summary>
        public static PluginSetupWriteResult Unsupported(string message) =>
            new(ConfigurationFileStatus.Failed, "", null, null, message);
    }
}
