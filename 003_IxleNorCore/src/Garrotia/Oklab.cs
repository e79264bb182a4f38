using System;

namespace IxleNor.Core.Garrotia;

/// <summary>
/// Oklab, enough of it to keep a lightness constant while walking a hue circle.
/// </summary>
public static class Oklab
{
	/// <summary>An Oklab coordinate: L is perceived lightness, A and B the two chroma axes.</summary>
	public readonly record struct Lab(double L, double A, double B)
	{
		/// <summary>Distance from the neutral axis. 0.17 is strongly saturated sRGB at L 0.70.</summary>
		public double Chroma => Math.Sqrt(A * A + B * B);

		/// <summary>Hue in degrees, 0..360.</summary>
		public double Hue
		{
			get
			{
				// Atan2 returns -180..180 degrees. Negative results are wrapped by adding 360, so
				// a hue of -90 comes back as 270.
				double degrees = Math.Atan2(B, A) * 180.0 / Math.PI;
				return degrees < 0 ? degrees + 360.0 : degrees;
			}
		}
	}

	/// <summary>Converts an sRGB colour, 0xRRGGBB with no alpha, to its Oklab coordinate.</summary>
	public static Lab From(uint rgb)
	{
		// Each channel is scaled to 0..1 and sRGB gamma is removed before the LMS matrix, because
		// Oklab is defined on linear light.
		double r = Linearize(((rgb >> 16) & 0xff) / 255.0);
		double g = Linearize(((rgb >> 8) & 0xff) / 255.0);
		double b = Linearize((rgb & 0xff) / 255.0);

		// The cube roots are taken on linear LMS. Dropping them would make the next matrix produce
		// a different space.
		double l = Math.Cbrt(0.4122214708 * r + 0.5363325363 * g + 0.0514459929 * b);
		double m = Math.Cbrt(0.2119034982 * r + 0.6806995451 * g + 0.1073969566 * b);
		double s = Math.Cbrt(0.0883024619 * r + 0.2817188376 * g + 0.6299787005 * b);

		return new Lab(
			0.2104542553 * l + 0.7936177850 * m - 0.0040720468 * s,
			1.9779984951 * l - 2.4285922050 * m + 0.4505937099 * s,
			0.0259040371 * l + 0.7827717662 * m - 0.8086757660 * s);
	}

	/// <summary>
	/// The sRGB colour with this lightness and hue at the requested chroma, or at the
	/// largest chroma that still fits the gamut.
	/// </summary>
	/// <param name="lightness">Oklab L, 0..1.</param>
	/// <param name="chroma">
	/// Requested chroma. Held exactly while in gamut, reduced just enough to fit once not.
	/// </param>
	/// <param name="hue">Degrees.</param>
	/// <returns>0xRRGGBB</returns>
	public static uint ToRgb(double lightness, double chroma, double hue)
	{
		// The hue in degrees becomes an angle. Chroma times cos and sin then gives the a and b
		// axes.
		double a = hue * Math.PI / 180.0;
		double cos = Math.Cos(a);
		double sin = Math.Sin(a);

		bool inGamut;

		// the straight chroma, which is what almost every access is
		inGamut = TryLinear(lightness, chroma * cos, chroma * sin, out _, out _, out _);

		// binary search for the largest fitting factor
		double low = 0;
		double high = chroma;
		// The search runs only when the full chroma misses the gamut. An in gamut request keeps
		// its exact chroma.
		if (!inGamut)
		{
			// Twenty four halvings narrow the bracket to chroma / 2^24. For chroma 0.17 that is
			// about 1e-8, well below one 8 bit step.
			for (int i = 0; i < RefineIterations; i++)
			{
				double mid = (low + high) / 2;
				if (TryLinear(lightness, mid * cos, mid * sin, out _, out _, out _))
				{
					// The low bound always holds a chroma that fits, and the high bound one that
					// does not. Keeping low below guarantees the returned colour fits.
					low = mid;
				}
				else
				{
					high = mid;
				}
			}
		}
		else
		{
			low = chroma;
		}

		// The linear channels are recomputed at the final chroma. The tolerance can leave them a
		// hair outside 0..1, and Encode clamps that.
		TryLinear(lightness, low * cos, low * sin,
			out double red, out double green, out double blue);

		return Pack(Encode(red), Encode(green), Encode(blue));
	}

	/// <summary>Shortest distance between two hues, 0..180.</summary>
	public static double HueDistance(double a, double b)
	{
		// The remainder gives 0..360. Anything over 180 is folded back, so 350 and 10 are 20
		// apart.
		double d = Math.Abs(a - b) % 360.0;
		return d > 180.0 ? 360.0 - d : d;
	}

	// --- internals

	const int RefineIterations = 24;

	static bool TryLinear(double lightness, double a, double b,
		out double r, out double g, out double blue)
	{
		double l = lightness + 0.3963377774 * a + 0.2158037573 * b;
		double m = lightness - 0.1055613458 * a - 0.0638541728 * b;
		double s = lightness - 0.0894841775 * a - 1.2914855480 * b;

		double l3 = l * l * l;
		double m3 = m * m * m;
		double s3 = s * s * s;

		r = 4.0767416621 * l3 - 3.3077115913 * m3 + 0.2309699292 * s3;
		g = -1.2684380046 * l3 + 2.6097574011 * m3 - 0.3413193965 * s3;
		blue = -0.0041960863 * l3 - 0.7034186147 * m3 + 1.7076147010 * s3;

		// a hair of tolerance so the search converges onto the boundary rather than away from it
		return r >= -0.0001 && r <= 1.0001 &&
		       g >= -0.0001 && g <= 1.0001 &&
		       blue >= -0.0001 && blue <= 1.0001;
	}

	static double Linearize(double channel) =>
		channel <= 0.04045 ? channel / 12.92 : Math.Pow((channel + 0.055) / 1.055, 2.4);

	/// <summary>
	/// The clamp runs before Pow. A slightly negative channel would otherwise make Pow return NaN.
	/// </summary>
	static double Encode(double channel)
	{
		double c = Math.Clamp(channel, 0.0, 1.0);
		return c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(c, 1.0 / 2.4) - 0.055;
	}

	/// <summary>
	/// Each channel is rounded to 0..255 and packed as 0xRRGGBB. Alpha is never set.
	/// </summary>
	static uint Pack(double r, double g, double b) =>
		((uint)Math.Clamp(Math.Round(r * 255.0), 0, 255) << 16) |
		((uint)Math.Clamp(Math.Round(g * 255.0), 0, 255) << 8) |
		(uint)Math.Clamp(Math.Round(b * 255.0), 0, 255);
}
