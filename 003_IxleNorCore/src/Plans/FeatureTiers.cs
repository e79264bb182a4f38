namespace IxleNor.Core.Plans;

/// <summary>
/// The minimum tier each feature is granted on. This is the single place a
/// feature's tier is decided, so a feature moving between tiers is a change
/// here and nowhere else.
///
/// There is deliberately no "none" entry: every feature belongs to some tier,
/// and an unknown feature throws rather than being open.
/// </summary>
public static class FeatureTiers
{
    /// <summary>
    /// Tiers are compared by the caller. An unlisted enum value, including one cast from an
    /// integer, throws instead of falling through to any tier.
    /// </summary>
    public static PlanTier MinTier(Feature feature) =>
        feature switch
        {
            // Pro - the device software.
            Feature.SaveUserProfiles => PlanTier.Pro,
            Feature.CloudProfileBackup => PlanTier.Pro,
            Feature.StockPluginSupport => PlanTier.Pro,
            Feature.MultiDaw => PlanTier.Pro,
            Feature.AutoDawDetection => PlanTier.Pro,
            Feature.MultiController => PlanTier.Pro,

            // Garrotia - hardware features, plus priority support.
            Feature.PrioritySupport => PlanTier.Garrotia,
            Feature.FineAdjustment => PlanTier.Garrotia,
            Feature.MixerView => PlanTier.Garrotia,
            Feature.OnOffAndAb => PlanTier.Garrotia,
            Feature.Bypass => PlanTier.Garrotia,
            Feature.UndoRedo => PlanTier.Garrotia,
            Feature.DeepOsIntegration => PlanTier.Garrotia,

            _ => throw new ArgumentOutOfRangeException(
                nameof(feature),
                feature,
                "Unknown feature; add it to FeatureTiers.MinTier"
            ),
        };
}
