namespace IxleNor.Core.Plugins;

public static class TallavikCategoryResolver
{
    // Order matters: the first keyword that matches wins, so the more specific
    // entries come first ("synthsampler" before "sampler" and "synth").
    private static readonly (string keyword, TallavikCategory category, bool acceptsSubstring)[]
        EffectKeywords =
        [
            ("reverb", TallavikCategory.Reverb, acceptsSubstring: true),
            ("spatial", TallavikCategory.Reverb, acceptsSubstring: true),
            ("delay", TallavikCategory.Delay, acceptsSubstring: true),
            // exact only: "eq" occurs inside other words, e.g. "frequency"
            ("eq", TallavikCategory.EQ, acceptsSubstring: false),
            ("dynamics", TallavikCategory.Dynamics, acceptsSubstring: true),
            ("mastering", TallavikCategory.Dynamics, acceptsSubstring: true),
            ("channel strip", TallavikCategory.ChannelStrip, acceptsSubstring: true),
            ("distortion", TallavikCategory.Distortion, acceptsSubstring: true),
            ("filter", TallavikCategory.Filter, acceptsSubstring: true),
            ("modulation", TallavikCategory.Modulation, acceptsSubstring: true),
            ("pitch shift", TallavikCategory.Modulation, acceptsSubstring: true),
        ];

    private static readonly (string keyword, TallavikCategory category, bool acceptsSubstring)[]
        InstrumentKeywords =
        [
            ("synthsampler", TallavikCategory.SynthSampler, acceptsSubstring: true),
            ("drum", TallavikCategory.Drum, acceptsSubstring: true),
            ("piano", TallavikCategory.Piano, acceptsSubstring: true),
            ("sampler", TallavikCategory.Sampler, acceptsSubstring: true),
            ("synth", TallavikCategory.Synth, acceptsSubstring: true),
        ];

    /// <summary>
    /// The cloud's category when it names one, otherwise the first keyword
    /// found in the plugin's own category segments (instrument keywords for
    /// instruments, effect keywords for everything else).
    ///
    /// Null when neither the cloud string nor the plugin's category yields one.
    /// </summary>
    public static TallavikCategory? Resolve(string? cloudCategory, string? rawCategory,
        PluginType type)
    {
        // A category the cloud names always wins, even when the plugin's own segments point
        // somewhere else.
        if (TallavikCategoryExtensions.TryParse(cloudCategory, out var fromCloud))
            return fromCloud;

        // Any type other than Instrument uses the effect keywords, including types that are
        // neither.
        var keywords = type == PluginType.Instrument ? InstrumentKeywords : EffectKeywords;

        foreach (var segment in Segments(rawCategory))
        {
            foreach (var (keyword, category, acceptsSubstring) in keywords)
            {
                // Segments are lowercased and keywords are lowercase, so Ordinal here still
                // behaves case-insensitively. With "Fx|Mastering|Limiter", "mastering" matches and
                // the result is Dynamics.
                if (segment == keyword || (acceptsSubstring && segment.Contains(
                        keyword, StringComparison.Ordinal)))
                    return category;
            }
        }

        return null;
    }

    /// <summary>VST3 multi-valued: <c>Fx|Reverb</c>, <c>Fx|Mastering|Limiter</c>.</summary>
    private static IEnumerable<string> Segments(string? rawCategory)
    {
        if (string.IsNullOrWhiteSpace(rawCategory))
            yield break;

        // Empty segments from "Fx||Reverb" are dropped; a segment of only spaces stays and matches
        // nothing.
        foreach (var segment in rawCategory.Split('|', StringSplitOptions.RemoveEmptyEntries))
            yield return segment.Trim().ToLowerInvariant();
    }
}
