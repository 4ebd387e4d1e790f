using System.Globalization;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Colour helpers shared by the effects: two-colour blends, alpha scaling and the hex text that
/// palette strings use.
/// </summary>
public static class ColorUtils
{
    /// <summary>
    /// Moves each channel, alpha included, from the first colour to the second by the ratio; 0
    /// gives the first colour and 1 the second.
    /// </summary>
    public static SKColor Get2ColorBlend(SKColor color1, SKColor color2, double ratio) =>
        new(Blend(color1.Red, color2.Red, ratio), Blend(color1.Green, color2.Green, ratio), Blend(color1.Blue, color2.Blue, ratio), Blend(color1.Alpha, color2.Alpha, ratio));

    public static System.Drawing.Color Get2ColorBlend(System.Drawing.Color color1, System.Drawing.Color color2, double ratio) =>
        System.Drawing.Color.FromArgb(Blend(color1.A, color2.A, ratio), Blend(color1.R, color2.R, ratio), Blend(color1.G, color2.G, ratio), Blend(color1.B, color2.B, ratio));

    public static SKColor GetTransparentColor(SKColor color, double alpha01) => AdjustAlpha(color, alpha01);

    /// <summary>
    /// The colour with its alpha scaled by the factor, e.g. alpha 200 at 0.5 gives 100.
    /// </summary>
    public static SKColor AdjustAlpha(SKColor color, double factor) => color.WithAlpha(ToByte(color.Alpha * factor));

    /// <summary>
    /// Eight upper-case hex digits, AARRGGBB, e.g. "FFFFBF00".
    /// </summary>
    public static string ToHexARGB(SKColor color) => ((uint)color).ToString("X8", CultureInfo.InvariantCulture);

    private static byte Blend(byte from, byte to, double ratio) => ToByte(from + (to - from) * ratio);

    private static byte ToByte(double value) => (byte)Math.Clamp(Math.Round(value), 0, 255);
}
