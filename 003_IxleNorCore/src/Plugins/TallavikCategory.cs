/*
 * Plugin categories, with effect kinds listed first and then instrument kinds.
 */
namespace IxleNor.Core.Plugins;

public enum TallavikCategory
{
    Reverb,
    Delay,
    EQ,
    Dynamics,
    ChannelStrip,
    Distortion,
    Filter,
    Modulation,
    OtherFx,
    Drum,
    External,
    Piano,
    Sampler,
    Synth,
    SynthSampler,
    OtherInstrument
}
