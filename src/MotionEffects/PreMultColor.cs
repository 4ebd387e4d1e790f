/*
 * Stores a color as premultiplied alpha, red, green and blue bytes, where each color channel is
 * already scaled by alpha. Constructors convert from straight SKColor or raw channel values, and
 * the blending helpers work directly on the premultiplied bytes. Equality, hashing and ToString
 * all rest on the packed ARGB integer.
 */
using System;
using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public readonly struct PreMultColor : IEquatable<PreMultColor>
{
	public PreMultColor(SKColor straightColor)
	{
		// Integer math truncates: red 200, green 100 and blue 50 at alpha 128 give 100, 50 and 25.
		this.R = (byte)(straightColor.Red * straightColor.Alpha / 255);
		this.G = (byte)(straightColor.Green * straightColor.Alpha / 255);
		this.B = (byte)(straightColor.Blue * straightColor.Alpha / 255);
		this.A = straightColor.Alpha;
	}

	public PreMultColor(SKColor straightColor, double alphaPct)
	{
		// Scales alpha first and premultiplies with the scaled value; Convert.ToByte rounds and
		// throws OverflowException if the product falls outside 0..255.
		this.A = Convert.ToByte(alphaPct * straightColor.Alpha);
		this.R = (byte)(straightColor.Red * this.A / 255);
		this.G = (byte)(straightColor.Green * this.A / 255);
		this.B = (byte)(straightColor.Blue * this.A / 255);
	}

	public PreMultColor(PreMultColor preMultColor, double alphaPct)
	{
		// Scales all four premultiplied channels by the same factor, which keeps them
		// premultiplied.
		this.A = Convert.ToByte(alphaPct * preMultColor.A);
		this.R = Convert.ToByte(alphaPct * preMultColor.R);
		this.G = Convert.ToByte(alphaPct * preMultColor.G);
		this.B = Convert.ToByte(alphaPct * preMultColor.B);
	}

	public PreMultColor(int alpha, int red, int green, int blue)
	{
		// The casts keep only the low 8 bits; no range check is made.
		this.A = (byte)alpha;
		this.R = (byte)red;
		this.G = (byte)green;
		this.B = (byte)blue;
	}

	internal PreMultColor(int premultARGB)
	{
		this.A = (byte)((premultARGB >> 24) & 255);
		this.R = (byte)((premultARGB >> 16) & 255);
		this.G = (byte)((premultARGB >> 8) & 255);
		this.B = (byte)((premultARGB >> 0) & 255);
	}

	public static PreMultColor FromStdColor(int alpha, int red, int green, int blue)
	{
		// Uses the same truncating premultiplication as the SKColor constructor.
		var premultRed = (byte)(red * alpha / 255);
		var premultGreen = (byte)(green * alpha / 255);
		var premultBlue = (byte)(blue * alpha / 255);
		return new PreMultColor(alpha, premultRed, premultGreen, premultBlue);
	}

	public static PreMultColor Transparent => new(0, 0, 0, 0);

	public static PreMultColor White => new(255, 255, 255, 255);

	public byte R { get; }

	public byte G { get; }

	public byte B { get; }

	public byte A { get; }

	/// <summary>
	/// Alpha lands in the top byte, so the result is negative whenever A is 128 or more.
	/// </summary>
	public int ARGB => (this.A << 24) | (this.R << 16) | (this.G << 8) | (this.B << 0);

	public int MaxChannel => Math.Max(Math.Max(this.R, this.G), this.B);

	/// <summary>
	/// Alpha is not checked, so a fully transparent color also counts as black.
	/// </summary>
	public bool IsBlack => this.R == 0 && this.G == 0 && this.B == 0;

	public static bool operator ==(PreMultColor left, PreMultColor right)
	{
		return left.Equals(right);
	}

	public static bool operator !=(PreMultColor left, PreMultColor right)
	{
		return !(left == right);
	}

	/// <summary>
	/// Composites blendColor over this color with the premultiplied source-over rule.
	/// </summary>
	public PreMultColor AlphaBlend(PreMultColor blendColor)
	{
		// special cases

		if (blendColor.A == 255 || this.A == 0)
		{
			return blendColor;
		}

		if (blendColor.A == 0)
		{
			return this;
		}

		// 255 equals 100% and blending is equal to new alpha plus the inverse alpha remaining of the color multiplied by it's color %

		var inverse = 255 - blendColor.A;
		// Example: this color A255 R200 G0 B0 under blend A128 R0 G0 B64 gives inverse 127, red 0
		// + 200*127/255 = 99, blue 64 and alpha 128 + 127 = 255.
		var red = blendColor.R + this.R * inverse / 255;
		var green = blendColor.G + this.G * inverse / 255;
		var blue = blendColor.B + this.B * inverse / 255;
		return new PreMultColor(blendColor.A + (this.A * inverse) / 255, red, green, blue);
	}

	/// <summary>
	/// Moves every channel, alpha included, pct100 percent of the way to 255; with 50, red 100
	/// becomes 100 + 155*50/100 = 177.
	/// </summary>
	public PreMultColor Brighten(int pct100)
	{
		var newA = (255 - this.A) * pct100 / 100;
		var newR = (255 - this.R) * pct100 / 100;
		var newG = (255 - this.G) * pct100 / 100;
		var newB = (255 - this.B) * pct100 / 100;
		return new PreMultColor(this.A + newA, this.R + newR, this.G + newG, this.B + newB);
	}

	public bool Equals(PreMultColor other)
	{
		return this.A == other.A && this.R == other.R && this.G == other.G && this.B == other.B;
	}

	/// <summary>
	/// Takes the channel-wise maximum of the two colors.
	/// </summary>
	public PreMultColor MixMax(PreMultColor otherColor)
	{
		return new PreMultColor(Math.Max(this.A, otherColor.A), Math.Max(this.R, otherColor.R), Math.Max(this.G, otherColor.G), Math.Max(this.B, otherColor.B));
	}

	public override bool Equals(object? obj)
	{
		if (obj is null || this.GetType() != obj.GetType())
		{
			return false;
		}

		var other = (PreMultColor)obj;
		return this.Equals(other);
	}

	public override int GetHashCode()
	{
		// Uses the packed ARGB, so equal colors hash equally.
		return this.ARGB;
	}

	/// <summary>
	/// Eight hex digits in A, R, G, B order.
	/// </summary>
	public override string ToString() => this.ARGB.ToString("X8");
}
