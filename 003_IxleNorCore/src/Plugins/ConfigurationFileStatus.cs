/*
 * Lifecycle state of a configuration file, including overwrite refusal and awaiting consent.
 */
namespace IxleNor.Core.Plugins;

public enum ConfigurationFileStatus
{
    Pending,
    Created,
    Failed,
    WillNotOverwrite,
    AwaitingConsent
}
