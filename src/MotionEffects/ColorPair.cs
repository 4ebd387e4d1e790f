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
}
