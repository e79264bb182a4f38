using IxleNor.Core.Plugins;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// A plugin's resolved accent colors when it renders.
/// </summary>
public sealed record AccentPalette(uint Primary, uint Secondary) {
    public static readonly AccentPalette Default = new(0xFFFFFF, 0x404040);
}

/// <summary>
/// The stock, category-derived accent pair a plugin uses: one vivid hue per category, effects along
/// the cyan→magenta arc and instruments along orange→green, with a muted default pair for a plugin
/// that declares no category.
/// </summary>
public static class CategoryPalette {
    private const double EffectArcStart = 192;          // cyan
    private const double EffectArcEnd = 338;            // magenta
    private const double InstrumentArcStart = 22;       // orange
    private const double InstrumentArcEnd = 152;        // green
    private const int EffectCount = 9;
    private const int InstrumentCount = 7;

    /// <summary>The muted pair for an effect plugin that declares no category.</summary>
    public static readonly AccentPalette EffectDefault = HuePalette.From(250, PaletteTone.Muted);

    /// <summary>The muted pair for an instrument plugin that declares no category.</summary>
    public static readonly AccentPalette InstrumentDefault = HuePalette.From(70, PaletteTone.Muted);

    /// <summary>
    /// The stock accent for a plugin given its declared category and type, falling back to the muted
    /// default for its type when the plugin declares no category.
    /// </summary>
    public static AccentPalette For(TallavikCategory? category, PluginType type) =>
        category is { } declared ? For(declared) : type == PluginType.Instrument ? InstrumentDefault : EffectDefault;

    /// <summary>The vivid stock accent for one category, on its contiguous hue arc.</summary>
    public static AccentPalette For(TallavikCategory category) => HuePalette.From(HueOf(category), PaletteTone.Vivid);

    /// <summary>
    /// The hue the category occupies, spread evenly along its arc so adjacent categories read as
    /// neighbors: effects from cyan to magenta, instruments from orange to green.
    /// </summary>
    public static double HueOf(TallavikCategory category) {
        // The enum value is the position on the arc: effects come first (0 to 8), and instruments
        // follow (9 to 15), offset by EffectCount.
        int index = (int)category;
        return category.IsEffect()
            ? Along(EffectArcStart, EffectArcEnd, index, EffectCount)
            : Along(InstrumentArcStart, InstrumentArcEnd, index - EffectCount, InstrumentCount);
    }

    /// <summary>
    /// Dividing by count - 1 puts the first category on start and the last on end. Effects step
    /// (338 - 192) / 8 = 18.25°, so index 0 → 192 and index 8 → 338. Instruments step 130 / 6 ≈
    /// 21.67°, so index 9 → 22 and index 15 → 152.
    /// </summary>
    private static double Along(double start, double end, int index, int count) =>
        start + ((end - start) * index / (count - 1));
}
