using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public struct ColorPair
{
	public SKColor StartColor { readonly get; set; } = new();
	public SKColor EndColor { readonly get; set; } = new();

	public ColorPair(SKColor newStartColor, SKColor newEndColor)
	{
		StartColor = newStartColor;
		EndColor = newEndColor;
	}

	public static ColorPair White => new(SKColors.White, SKColors.White);

	/// <summary>
	/// The colour at this point of the effect, 0 giving the start colour and 1 the end colour.
	/// </summary>
	public readonly SKColor GetBlendedColor(double timeRatio) => ColorUtils.Get2ColorBlend(StartColor, EndColor, timeRatio);
}
