using System;
using System.Collections.Generic;
using System.Linq;

namespace IxleNor.Core.Controllers.Definitions;

// How a feedback target's color is turned into outgoing messages: what computes the color's
// fields (`Encoding`), which target builds the message (`Target`), the value of a color-less
// update (`Off`), and an optional brightness message to follow up with.
public sealed record ColorOutput(
    ColorEncoding Encoding,
    OutputTarget Target,
    byte Off,
    BrightnessOutput? Brightness = null)
{
    // The messages describing `rgb`. Without a brightness follow-up: the color message, or,
    // with a null `rgb` or a color the encoding doesn't match, the bare off frame. With one:
    // the color message when the encoding matches, then the brightness message carrying
    // Brightness.On when there is a color, else Brightness.Off.
    public IEnumerable<OutputMessage> MessagesFor(uint? rgb, byte address, byte number)
    {
        // Null rgb skips the encoding entirely, so fields is null for both "no color" and "no
        // match".
        var fields = rgb is { } color ? Encoding.FieldsFor(color) : null;

        // With no brightness follow-up, a color-less or unmatched update still sends the off
        // frame, so the light is always given a color message.
        if (Brightness is not { } brightness)
        {
            // The off frame carries Off as its value with all three channels 0.
            var target = fields ?? new ColorFields(Off, 0, 0, 0);
            yield return new OutputMessage(OutputPart.Color, Target.Build(target.With(address, number)));
            yield break;
        }

        // With a brightness follow-up, an unmatched color sends no color message; only the
        // brightness one goes out.
        if (fields is { } present)
            yield return new OutputMessage(OutputPart.Color, Target.Build(present.With(address, number)));
        yield return new OutputMessage(
            OutputPart.Brightness,
            brightness.Message.Message(rgb is null ? brightness.Off : brightness.On));
    }
}

// The value and the R, G, B channels of a color message. The location half, address and
// number, comes from the device; `With` pairs the two up into a complete OutputFields.
public readonly record struct ColorFields(byte Value, byte R, byte G, byte B)
{
    public OutputFields With(byte address, byte number) => new(Value, R, G, B, address, number);

    // The fields for `value` and `rgb`: each channel scaled from 0-255 to 0-127, rounded.
    public static ColorFields Of(byte value, uint rgb) => new(
        value,
        Scale((rgb >> 16) & 0xFF, 127),
        Scale((rgb >> 8) & 0xFF, 127),
        Scale(rgb & 0xFF, 127));

    // One channel (0-255) scaled to 0-`max`, rounded.
    public static byte Scale(uint channel, byte max) => (byte)Math.Round(channel / 255.0 * max);
}

// How a feedback target's color fields are computed from an RGB color; `null` means the RGB
// doesn't match this encoding.
public abstract record ColorEncoding
{
    protected ColorEncoding() { }

    public abstract ColorFields? FieldsFor(uint rgb);
}

// The raw RGB encoding: value 0, with each channel (0-255) scaled to 0-`Scale`.
public sealed record RgbEncoding(byte Scale = 127) : ColorEncoding
{
    public override ColorFields? FieldsFor(uint rgb) =>
        new(0, ColorFields.Scale((rgb >> 16) & 0xFF, Scale), ColorFields.Scale((rgb >> 8) & 0xFF, Scale), ColorFields.Scale(rgb & 0xFF, Scale));
}

// The hue encoding: the color's hue mapped to a value, with R, G, B carrying the color.
public sealed record HueEncoding(HueScale Scale) : ColorEncoding
{
    public byte? ValueFor(uint rgb) =>
        Hue.Of(rgb) is { } hue ? Scale.ValueFor(hue) : null;

    public override ColorFields? FieldsFor(uint rgb) =>
        ValueFor(rgb) is { } value ? ColorFields.Of(value, rgb) : null;
}

// The palette encoding: the index of the nearest entry, or no match with an empty palette.
public sealed record PaletteEncoding(IReadOnlyList<PaletteEntry> Entries) : ColorEncoding
{
    public byte? ValueFor(uint rgb) =>
        Entries.Count == 0
            ? null
            : Entries.MinBy(entry => Distance(entry.Rgb, rgb)).Index;

    public override ColorFields? FieldsFor(uint rgb) =>
        ValueFor(rgb) is { } value ? ColorFields.Of(value, rgb) : null;

    // Weighted Euclidean ("redmean") distance:
    // (2+r/256)·dR² + 4·dG² + (2+(255−r)/256)·dB², with r the mean red of the two colors.
    private static double Distance(uint a, uint b)
    {
        // Each channel is widened to double before subtracting, so differences can go negative
        // without unsigned wrap-around.
        double ar = (a >> 16) & 0xFF, ag = (a >> 8) & 0xFF, ab = a & 0xFF;
        double br = (b >> 16) & 0xFF, bg = (b >> 8) & 0xFF, bb = b & 0xFF;
        double red = (ar + br) / 2;
        double dr = ar - br, dg = ag - bg, db = ab - bb;
        return (2 + red / 256) * dr * dr + 4 * dg * dg + (2 + (255 - red) / 256) * db * db;
    }
}

// A palette color: its value, and the application RGB it stands for.
public readonly record struct PaletteEntry(byte Index, uint Rgb);

// How a hue (0-360) maps onto the value range `Min`..`Max`: `StartHue` maps to `Min`, and the
// value grows with the distance from it around the circle, in the direction given by
// `Descending`.
public sealed record HueScale(byte Min, byte Max, double StartHue, bool Descending)
{
    public byte ValueFor(double hue)
    {
        // C# % keeps the dividend's sign, so adding 360 and taking % again folds any offset into
        // 0..360; e.g. StartHue 30, hue 10, ascending: -20 % 360 = -20, +360 = 340.
        double wrapped = (((Descending ? StartHue - hue : hue - StartHue) % 360) + 360) % 360;
        // Worked number: Min 0, Max 127, wrapped 340 gives 0 + round(340/360·127) = 0 + 120 = 120.
        // A hue exactly at StartHue gives Min.
        return (byte)(Min + Math.Round(wrapped / 360 * (Max - Min)));
    }
}
