/*
 * Plan tiers with explicit integer values; Free is zero.
 */
namespace IxleNor.Core.Plans;

public enum PlanTier
{
    Free = 0,
    Pro = 1,
    Garrotia = 2
}
