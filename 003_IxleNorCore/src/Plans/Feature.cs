/*
 * Features that plan tiers can grant, from saving user profiles to OS integration.
 */
namespace IxleNor.Core.Plans;

public enum Feature
{
    SaveUserProfiles,
    CloudProfileBackup,
    StockPluginSupport,
    MultiDaw,
    AutoDawDetection,
    MultiController,
    PrioritySupport,
    FineAdjustment,
    MixerView,
    OnOffAndAb,
    Bypass,
    UndoRedo,
    DeepOsIntegration
}
