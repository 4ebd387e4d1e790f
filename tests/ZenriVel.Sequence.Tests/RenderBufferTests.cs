/*
 * Tests the pixel buffers and the timing and colour values that rendering reads. Parms builds a
 * RenderTime for a size and a tick within a tick range, wraps it in RenderParms, and loads a
 * palette from which the colour queries then blend. The buffers hold PreMultColor values, whose
 * channels are already multiplied by alpha and whose constructor takes alpha first. The tests
 * check pixel indexing, blending, buffer reuse, and the row flip between Skia bitmaps and buffer
 * rows.
 */
namespace ZenriVel.Sequence.Tests;

public class RenderBufferTests
{
    private static readonly PreMultColor Red = new(SKColors.Red);
    private static readonly PreMultColor Blue = new(SKColors.Blue);

    private static RenderParms Parms(int width, int height, string palette, int tick = 0, int ticks = 10)
    {
        var time = new RenderTime(width, height);
        time.SetTickRange(0, ticks);
        time.AbsoluteTick = tick;
        var parms = new RenderParms(time);
        parms.String2Palette(palette);
        return parms;
    }

    [Fact]
    public void RgbArrayKeepsPixelsWithRowZeroAtTheBottom()
    {
        var array = new RgbArrayClass(3, 2);
        array.SetColor(1, 0, Red);
        array.SetRGB(2, 1, 0, 0, 255);

        Assert.Equal(Red, array.GetColor(1, 0));
        Assert.Equal(Blue, array.GetColor(2, 1));
        Assert.Equal(PreMultColor.Transparent, array.GetColor(1, 1));
        // Row 5 is past the two rows of this buffer, and reading it returns transparent instead of
        // throwing.
        Assert.Equal(PreMultColor.Transparent, array.GetColor(0, 5));

        // Overlay blends over what is there; otherwise each channel keeps its larger value.
        array.UpdateColor(1, 0, new PreMultColor(SKColors.Blue, 0.5), true);
        // Half-alpha blue premultiplies to alpha 128 and blue 128. Over opaque red, the red keeps
        // 255 × (1 − 128/255) ≈ 127, giving A 255, R 127, B 128.
        Assert.Equal(new PreMultColor(255, 127, 0, 128), array.GetColor(1, 0));
        array.UpdateColor(2, 1, Red, false);
        // Red combined by channel maximum with the blue already there gives magenta.
        Assert.Equal(new PreMultColor(255, 255, 0, 255), array.GetColor(2, 1));

        array.Fill(Red);
        Assert.Equal(Red, array.GetColor(0, 1));
        array.Clear();
        Assert.Equal(PreMultColor.Transparent, array.GetColor(0, 1));
    }

    [Fact]
    public void RenderRgbArrayIsReusedWhileItsSizeHoldsAndSetsHues()
    {
        RenderRgbArray? buffer = null;
        var parms = Parms(4, 3, "FFFF0000,1");

        // CheckSize returns false when it has to create the buffer, and here the buffer was null.
        Assert.False(RenderRgbArray.CheckSize(parms, ref buffer));
        buffer.SetColor(0, 0, SKColors.Red);
        // The size is the same, so the buffer and its red pixel are kept and true is returned.
        Assert.True(RenderRgbArray.CheckSize(parms, ref buffer));
        Assert.Equal(Red, buffer.GetPreMultColor(0, 0));
        RenderRgbArray.CheckAndClear(parms, ref buffer);
        Assert.Equal(PreMultColor.Transparent, buffer.GetPreMultColor(0, 0));

        // (9, 9) is outside the 4x3 buffer, and the write is dropped without an exception.
        buffer.SetColor(9, 9, SKColors.Red);
        buffer.SetHue(0, 0, 0);
        buffer.SetHue(1, 0, 0.5);
        buffer.SetHSV(2, 0, new ZenriVel.DotNetShared.Color.HSVValue { Hue = 2 / 3.0, Saturation = 1, Value = 1 });
        Assert.Equal(Red, buffer.GetPreMultColor(0, 0));
        // Hue 0.5 is cyan: alpha 255, red 0, green 255, blue 255.
        Assert.Equal(new PreMultColor(255, 0, 255, 255), buffer.GetPreMultColor(1, 0));
        Assert.Equal(Blue, buffer.GetPreMultColor(2, 0));
    }

    [Fact]
    public void RenderSkiaFlipsSkiaRowsAndMapsAlphaToPaletteColours()
    {
        var parms = Parms(2, 2, "FFFF0000,1;FF0000FF,1");
        using var skia = new RenderSkia(2, 2);

        // Skia's row 0 is the top; read back it is row 1.
        skia.SetColor(0, 0, SKColors.White.WithAlpha(200));
        skia.SetColor(1, 0, SKColors.White.WithAlpha(50));
        // With a height of 2, Skia row 0 reads back as buffer row 1 because rows are counted from
        // the bottom.
        Assert.Equal(200, skia.GetPreMultColor(0, 1).A);
        Assert.Equal(PreMultColor.Transparent, skia.GetPreMultColor(0, 0));

        // Two colours split alpha at 128: 200 picks blue and becomes opaque, 50 keeps red soft.
        skia.ApplyMetaballColorMap(parms, false, 100);
        Assert.Equal(Blue, skia.GetPreMultColor(0, 1));
        Assert.Equal(new PreMultColor(SKColors.Red.WithAlpha(50)), skia.GetPreMultColor(1, 1));

        // All four values at 100 need no filter, so the method returns null.
        Assert.Null(RenderSkia.GetColorFilter(100, 100, 100, 100));
        // Lowering only the first value to 50 roughly halves red, so white is drawn with R near
        // 128 and G at 255.
        using var filter = RenderSkia.GetColorFilter(50, 100, 100, 100);
        using var paint = new SKPaint { Color = SKColors.White, ColorFilter = filter };
        skia.Clear();
        using (var canvas = new SKCanvas(skia.Bitmap))
        {
            canvas.DrawPaint(paint);
        }

        Assert.InRange(skia.GetPreMultColor(0, 0).R, 126, 129);
        Assert.Equal(255, skia.GetPreMultColor(0, 0).G);
    }

    [Fact]
    public void PreMultColorPremultipliesAndBlends()
    {
        var half = new PreMultColor(new SKColor(200, 100, 0, 128));
        // Each channel is scaled by 128/255, so 200 becomes 100 and 100 becomes 50. ToString
        // writes A, R, G, B in hex as 80 64 32 00.
        Assert.Equal((100, 50, 0, 128), ((int)half.R, (int)half.G, (int)half.B, (int)half.A));
        Assert.Equal(half, PreMultColor.FromStdColor(128, 200, 100, 0));
        Assert.Equal("80643200", half.ToString());

        var under = new PreMultColor(255, 200, 0, 0);
        var over = new PreMultColor(128, 50, 0, 0);
        // The argument is drawn over the receiver. Red is 50 + 200 × 127/255 = 149.6, stored as
        // 149, and alpha reaches 255.
        Assert.Equal(new PreMultColor(255, 149, 0, 0), under.AlphaBlend(over));
        Assert.Equal(Red, over.AlphaBlend(Red));
        Assert.Equal(under, under.AlphaBlend(PreMultColor.Transparent));
        Assert.Equal(PreMultColor.White, half.Brighten(100));
        // MixMax keeps the larger value of each channel.
        Assert.Equal(new PreMultColor(255, 200, 0, 255), under.MixMax(Blue));
        // Scaling by 0.5 halves every channel: 128, 100, 50 become 64, 50, 25.
        Assert.Equal(new PreMultColor(64, 50, 25, 0), new PreMultColor(half, 0.5));
    }

    [Fact]
    public void RenderTimeAndParmsFollowTheEffectsTicks()
    {
        // Tick 4 of 10. The first entry fades from red to blue, and the next two are lime and
        // blue.
        var parms = Parms(7, 5, "FFFF0000,FF0000FF,1;FF00FF00,1;FF0000FF,1", tick: 4);
        var time = (RenderTime)parms.Time;

        // The ratio is (4 + 1) / 10 = 0.5. The times match 50 ms per tick: 4 × 50 = 200 and 10 ×
        // 50 = 500.
        Assert.Equal((0.5, 200, 500), (time.TimeRatio, time.EffectTime, time.EffectDuration));
        Assert.Equal(new SKColor(128, 0, 128), parms.GetColor(0));
        Assert.Equal(SKColors.Red, parms.GetStartColor(0));
        Assert.Equal(SKColors.Blue, parms.GetEndColor(0));
        // At this tick the three colours are purple, lime and blue. 0.75 lies half way between
        // lime and blue, which gives (0, 128, 128).
        Assert.Equal(new SKColor(0, 128, 128), parms.GetMultiColorBlend(0.75, false));
        // With true, the blend wraps back to the first colour. 0.9 is 0.7 of the way from blue to
        // purple, giving R 0.7 × 128 ≈ 90 and B 255 − 0.7 × 127 ≈ 166.
        Assert.Equal(new SKColor(90, 0, 166), parms.GetMultiColorBlend(0.9, true));
        Assert.Equal(128, parms.GetTransparentColor(1, 0.5).Alpha);
        // Purple's hue is 300 of 360 degrees, which is 0.8333.
        Assert.Equal((0.8333, 1.0), (Math.Round(parms.GetHSV(0).Hue, 4), parms.GetHSV(0).Saturation));
        // The diagonal of a 7x5 buffer is √(49 + 25).
        Assert.Equal(Math.Sqrt(74), parms.DiagLen);

        parms.SetMirrorMode(true, true);
        // Mirroring both ways halves each side, rounding up: 7 becomes 4 and 5 becomes 3.
        Assert.Equal((4, 3), (parms.Width, parms.Height));

        // A negative end keeps the length and moves the range to the new start.
        time.SetTickRange(20, -1);
        time.AbsoluteTick = 29;
        // The range is now 20 to 29, and 29 is its last tick, so the ratio is 1.0. Sequence time
        // is 29 × 50 = 1450 ms.
        Assert.Equal((10, 1.0, 1450), (time.ExpectedTicks, time.TimeRatio, time.SequenceTime));
        time.Restart();
        // Restart goes back to the range's first tick: (0 + 1) / 10 = 0.1.
        Assert.Equal(0.1, time.TimeRatio);
    }
}
