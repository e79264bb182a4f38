namespace IxleNor.Core.Plugins;

public static class TallavikCategoryExtensions
{
    /// <summary>
    /// The effect categories come first in the enum, up to and including value 8;
    /// the instrument categories follow.
    /// </summary>
    public static bool IsEffect(this TallavikCategory category) =>
        (int)category <= 8;

    /// <summary>
    /// Only ChannelStrip has a spaced name; TryParse strips spaces, so "Channel Strip" parses back
    /// to the same value.
    /// </summary>
    public static string DisplayName(this TallavikCategory category) =>
        category switch
        {
            TallavikCategory.ChannelStrip => "Channel Strip",
            _ => category.ToString(),
        };
    
    public static bool TryParse(string name, out TallavikCategory category)
    {
        category = default;

        if (string.IsNullOrWhiteSpace(name))
            return false;

        // All spaces are removed before the case-insensitive lookup, so
        // "SpectralProcessor" and "Spectral Processor" are the same category.
        var normalized = name.Replace(" ", "").Trim();

        // "System.Enum.TryParse("1")" is true, because the text may be a number.
        // A plugin called "2" must not become a category.
        if (normalized.All(char.IsAsciiDigit))
            return false;

        // IsDefined rejects text that parses to a value outside the enum, such as a combined flags
        // string.
        return Enum.TryParse(normalized, ignoreCase: true, out category) && Enum.IsDefined(category);
    }
}
