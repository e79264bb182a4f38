namespace IxleNor.Core.Controllers.Definitions;

/// <summary>The hue of a packed RGB colour.</summary>
public static class Hue
{
    /// <summary>
    /// The hue in degrees, from 0 up to 360, of a 0xRRGGBB value; null for a grey, which has none.
    /// </summary>
    public static double? Of(uint rgb)
    {
        double red = (rgb >> 16 & 0xFF) / 255d;
        double green = (rgb >> 8 & 0xFF) / 255d;
        double blue = (rgb & 0xFF) / 255d;
        double max = Math.Max(red, Math.Max(green, blue));
        double chroma = max - Math.Min(red, Math.Min(green, blue));
        // Grey has no dominant channel, and the division below would divide by zero.
        if (chroma == 0) return null;
        // The red sector can go negative, e.g. magenta (1,0,1) gives -1, which is 300° once 360 is
        // added. Ties resolve to red, then green.
        double sector = max == red ? (green - blue) / chroma % 6
            : max == green ? (blue - red) / chroma + 2
            : (red - green) / chroma + 4;
        return (sector * 60 + 360) % 360;
    }
}
