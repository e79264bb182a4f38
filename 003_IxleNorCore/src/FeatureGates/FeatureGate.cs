/*
 * Names features that can be switched on or off independently.
 */
namespace IxleNor.Core.FeatureGates;

public enum FeatureGate
{
    UpgradePage,
    InvitePage,
    PluginScreenshot
}
