/*
 * Release channels the app can run on, Production through Debug.
 */
namespace IxleNor.Core.FeatureGates;

public enum ReleaseChannel
{
    Production,
    Preview,
    Staging,
    Debug
}
