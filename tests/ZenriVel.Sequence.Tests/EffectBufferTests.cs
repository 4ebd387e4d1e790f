/*
 * Checks an effect buffer's timing, palette, drawing and bitmap loading. Each test starts from one
 * helper that builds a small buffer with its timing, current tick and palette already set. Pixels
 * are read back with GetColor(x, y), and row y 0 is the bottom, as the bitmap test shows.
 */
using System.Drawing;
using ZenriVel.DotNetShared.Color;

namespace ZenriVel.Sequence.Tests;

public class EffectBufferTests
{
    /// <summary>
    /// Entries in the palette string are split by ';', and each is a start colour, an optional end
    /// colour and an active flag. The default therefore gives an active red-to-blue entry and an
    /// active lime entry.
    /// </summary>
    private static EffectBufferClass Buffer(int width = 4, int height = 3, string palette = "FFFF0000,FF0000FF,1;FF00FF00,1")
    {
        var buffer = new EffectBufferClass(width, height);
        buffer.SetTiming(10, 20);
        // Tick 14 falls inside the 10 to 20 span. The expected times below fit 50 ms a tick: 14
        // ticks give 700 ms, 4 ticks past the start give 200 ms, and the 10-tick span gives 500
        // ms.
        buffer.AbsoluteTick = 14;
        buffer.String2Palette(palette);
        return buffer;
    }

    [Fact]
    public void BufferTimesTheEffectAndServesAsItsRenderTime()
    {
        var buffer = Buffer();
        var height = new ParmStartStop("Height", 0, 100);
        height.FromString("R0R100");

        Assert.Equal((200, 700, 500, 0.5), (buffer.EffectTime, buffer.SequenceTime, buffer.EffectDuration, buffer.TimeRatio));
        // R0R100 ramps from 0 to 100, so at a time ratio of 0.5 the value is 50.
        Assert.Equal(50, height.GetValue(buffer));
        // Palette colour 0 at ratio 0.5 is half-way from red to blue, (128, 0, 128).
        Assert.Equal(Color.FromArgb(128, 0, 128), buffer.GetColor(0));
        Assert.Equal(new PreMultColor(SKColors.Lime), buffer.GetPreMultColor(1));

        buffer.AudioData = new TestAudio(440, 0.5);
        // The power is expected to follow the second argument given to TestAudio.
        Assert.Equal(0.5, buffer.CurrentAudioPower, 2);
    }

    [Fact]
    public void PaletteEntriesAndBlendsUseDrawingColours()
    {
        var buffer = Buffer();
        buffer.ClearPalette();
        buffer.AddPaletteEntry(Color.Red, Color.Blue, true);
        buffer.AddPaletteEntry(Color.White, Color.White, false);
        buffer.AddPaletteEntry(Color.Lime, Color.Lime, true);

        // The inactive white entry is written with flag 0, and entries whose start and end match
        // are written with a single colour.
        Assert.Equal("FFFF0000,FF0000FF,1;FFFFFFFF,0;FF00FF00,1", buffer.Palette2String());
        Assert.True(buffer.GetPaletteEntry(0, out var start, out var end, out var active));
        Assert.Equal((Color.Red.ToArgb(), Color.Blue.ToArgb(), true), (start.ToArgb(), end.ToArgb(), active));
        // (64, 128, 64) is the rounded mean of the mid-way purple (128, 0, 128) and lime (0, 255,
        // 0).
        Assert.Equal(Color.FromArgb(64, 128, 64), buffer.GetMultiColorBlend(0.5, false));
        // This is half alpha over that purple, premultiplied: 128 × 0.5 gives 64 for red and for
        // blue.
        Assert.Equal(new PreMultColor(128, 64, 0, 64), buffer.GetTransparentColor(0, 0.5));

        var blend = buffer.GetColorBlend(0.5f, 1f, false);
        // The stops at 0 and just under 0.5 both hold black, so the gradient stays black up to the
        // start fraction and turns sharply there.
        Assert.Equal([0, 0.499, 0.5, 1], blend.Positions.Select(p => Math.Round(p, 3)));
        Assert.Equal(Color.Black, blend.Colors[1]);
        var doughnut = buffer.GetColorBlendDoughnut(Color.Red, 0.2f, 0.6f, true, false);
        // The positions are the inner edge 0.2, the ring's middle 0.4 and a point just past the
        // outer edge 0.6.
        Assert.Equal([0, 0.199, 0.4, 0.601, 1], doughnut.Positions.Select(p => Math.Round(p, 3)));
        Assert.Equal(Color.Transparent, doughnut.Colors[0]);
        Assert.Equal(Color.Red, doughnut.Colors[4]);
        // A ring that starts at the very edge is clamped, not refused.
        Assert.Equal([0, 0.998, 0.9995, 1], RenderBitmap.GetColorBlendDoughnut(SKColors.Red, 1f, 1f, true, false).Positions.Select(p => Math.Round(p, 4)));
    }

    [Fact]
    public void LinesAndHsvPixelsLandWhereAsked()
    {
        var buffer = Buffer();
        var red = new PreMultColor(SKColors.Red);

        buffer.DrawHorizontlLine(1, red);
        buffer.DrawVerticalLine(3, new HSVValue { Hue = 2 / 3.0, Saturation = 1, Value = 1 });
        Assert.Equal(red, buffer.GetColor(0, 1));
        Assert.Equal(PreMultColor.Transparent, buffer.GetColor(0, 0));
        Assert.Equal(255, buffer.GetColor(3, 1).B);
        Assert.Equal(0, buffer.GetColor(3, 1).R);

        // x 4 is past the 4-wide buffer and y -1 is below it, so neither call changes a pixel.
        buffer.CheckThenSetColor(4, 0, red);
        buffer.CheckThenSetHSV(0, -1, buffer.GetHSV(0));
        buffer.SetHue(1, 0, 0);
        buffer.SetColorBlend(2, 0, 0.5, false);
        Assert.Equal(red, buffer.GetColor(1, 0));
        Assert.Equal(new PreMultColor(255, 64, 128, 64), buffer.GetColor(2, 0));
        // 0.8333 is 300/360, the hue of the purple palette colour.
        Assert.Equal(0.8333, buffer.GetHSV(0).Hue, 3);
        // This is the diagonal of the 4 x 3 buffer: sqrt(16 + 9).
        Assert.Equal(Math.Sqrt(25), buffer.DiagLen);
        Assert.InRange(buffer.GetColorInRange(new HSVValue { Hue = 0.2 }, new HSVValue { Hue = 0.4, Saturation = 1 }).Hue, 0.2, 0.4);
    }

    [Fact]
    public void BitmapsLoadTopRowAtTheTopShiftedAndCentred()
    {
        using var bitmap = new Bitmap(2, 2);
        bitmap.SetPixel(0, 0, Color.Red);
        bitmap.SetPixel(1, 1, Color.Blue);
        var red = new PreMultColor(SKColors.Red);
        var blue = new PreMultColor(SKColors.Blue);

        var buffer = Buffer();
        // Bitmap row 0 goes to the buffer's top row, y 2, so the image keeps its upright
        // orientation even though buffer rows count up from the bottom.
        buffer.LoadBitmap(bitmap);
        Assert.Equal(red, buffer.GetColor(0, 2));
        Assert.Equal(blue, buffer.GetColor(1, 1));

        buffer.Clear();
        // With offset (3, 2) the red pixel lands at (3, 0), two rows lower than before, and the
        // blue pixel would fall at x 4, past the edge.
        buffer.LoadBitmapOffset(bitmap, 3, 2);
        Assert.Equal(red, buffer.GetColor(3, 0));
        Assert.Equal(PreMultColor.Transparent, buffer.GetColor(0, 2));

        buffer.Clear();
        // Centring a 2 x 2 image in the 4 x 3 buffer shifts x by 1 and y by 0, so red lands at (1,
        // 2) and blue at (2, 1).
        buffer.LoadBitmapCenter(bitmap);
        Assert.Equal(red, buffer.GetColor(1, 2));
        Assert.Equal(blue, buffer.GetColor(2, 1));
    }
}
