namespace ZenriVel.DotNetShared.Color;

/// <summary>
/// Hue, saturation and value, each 0..1; a hue outside 0..1 wraps around the colour wheel.
/// </summary>
public struct HSVValue
{
    public double Hue { get; set; }

    public double Saturation { get; set; }

    public double Value { get; set; }

    public readonly SKColor ToColor() => SKColor.FromHsv((float)(Hue - Math.Floor(Hue)) * 360f, (float)Saturation * 100f, (float)Value * 100f);
}

public static class HSV
{
    /// <summary>
    /// The fully saturated, full brightness colour of the hue (0..1).
    /// </summary>
    public static SKColor Hue2Color(float hue) => new HSVValue { Hue = hue, Saturation = 1, Value = 1 }.ToColor();

    public static HSVValue Color2HSV(System.Drawing.Color color)
    {
        // SkiaSharp gives hue in degrees and saturation and value as 0..100.
        new SKColor(color.R, color.G, color.B, color.A).ToHsv(out var hue, out var saturation, out var value);
        return new HSVValue { Hue = hue / 360.0, Saturation = saturation / 100.0, Value = value / 100.0 };
    }
}
