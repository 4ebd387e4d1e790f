/*
 * Tests for the SuperStar morph rendering. The shared Sweep helper builds a ten-column morph from
 * red to blue. Each test renders it either into a bitmap at one time or across the time slices of
 * a TimeSliceMaster. The checks cover head colors, tail fades, shimmer and twinkle gating,
 * acceleration timing and clip limits. Layout supplies a vertical track with 10 sequence rows of 5
 * pixels, and NotDmx fills the DMX-mode argument.
 */
using ZenriVel.Sequence.SuperStar;

namespace ZenriVel.Sequence.Tests;

public class SuperStarTests
{
    private static readonly RGBWColorType Red = new(100, 0, 0, 100);
    private static readonly RGBWColorType Blue = new(0, 0, 100, 100);
    private static readonly RGBWColorType White = new(100, 100, 100, 100);

    /// <summary>
    /// A column five pixels tall moving from x 0 to x 9 over 0..100 cs, red turning blue, with a
    /// one-element head and a tail of the given length, white to black unless told.
    /// </summary>
    private static MorphScene Sweep(int tail = 20, TailEffectStyle style = TailEffectStyle.Normal, short acceleration = 0, ClipRectangleType? clip = null, RGBWColorType? tailEnd = null)
    {
        // The two states span y 0 to 4 and sit at x 0 and x 9, so the head walks one column at a
        // time across ten columns.
        var state1 = new StateType(0, 0, 0, 4, Red) { HeadLen = 1 };
        var state2 = new StateType(9, 0, 9, 4, Blue) { HeadLen = 1 };
        // The default tail end is Empty with white set to 100, so halfway down the tail reads R=50
        // G=50 B=50 W=100 rather than fading the fourth channel.
        var ramp = new RampType(White, tailEnd ?? RGBWColorType.Empty.WithWhite(100), tail, false, false, style, 10, 10);
        var plan = new MorphPlanType(0, 100, state1, state2, ramp, 1, 1, 0, 0, WrapAroundTypeEnum.NONE, false, 0, acceleration,
            SuperStarRenderer.TRANSPARENCY_IS_DEFAULT, false, clip ?? ClipRectangleType.NoClip);
        return MorphScene.Create(plan);
    }

    private static BaseLayoutType Layout(bool visualization = false, bool wrapAround = false) => new()
    {
        layout = new LayoutType([]) { nbrOfSeqRows = 10, physicalPixelsPerRibbon = 5 },
        visualizationMode = visualization,
        trackAttrs = new TrackAttrsType(0, 0, TrackAttrsOrientationEnum.ORIENTATION_VERTICAL, 0, wrapAround, false, 0, new PixelMultiplierType(false, new OrgExtType(0, 0, 0, 0), new OrgExtType(0, 0, 0, 0))),
    };

    private static readonly CCRModeDMXType NotDmx = new(false, 0, 0, DMXAddressingSchemeEnum.TIGHTLY_PACKED, 50, 170, 50);

    [Fact]
    public void MorphMovesItsHeadAcrossTheBitmapWithATailBehind()
    {
        var scene = Sweep();
        var bitmap = new RgbArrayClass(10, 8);

        // Renders the single moment at 50 cs into the whole 10 by 8 bitmap.
        scene.ToBitmap(bitmap, 50, new Random(1), new SKRectI(0, 0, 10, 8));

        // Each of the ten elements gets 10 cs of the 0 to 100 cs span, so element k runs from 10k
        // to 10k+10.
        Assert.Equal(10, scene.MorphElements.Count);
        Assert.Equal((50, 60), (scene.MorphElements[5].StartTime, scene.MorphElements[5].EndTime));
        Assert.Equal((90, 100), (scene.MorphElements[9].StartTime, scene.MorphElements[9].EndTime));
        // Element 5 is the head, 5/9 of the way from red to blue; row 0 is the bottom.
        Assert.Equal(new RGBWColorType(45, 0, 55, 100).ToPreMult(), bitmap.GetColor(5, 0));
        // Rows 0 and 4 are both inside the five-pixel column, while row 7 lies above it.
        Assert.Equal(bitmap.GetColor(5, 0), bitmap.GetColor(5, 4));
        Assert.Equal(PreMultColor.Transparent, bitmap.GetColor(5, 7));
        // Element 4 ended at 50 (tail age 0, white), element 3 at 40 (half way to black).
        Assert.Equal(PreMultColor.White, bitmap.GetColor(4, 2));
        // With a 20 cs tail, element 3 ended at 40 cs and is 10 cs old at 50 cs, which is half the
        // tail.
        Assert.Equal(new RGBWColorType(50, 50, 50, 100).ToPreMult(), bitmap.GetColor(3, 2));
        // Element 2's tail has fully elapsed (30 + 20 = 50 cs), and element 6 only starts at 60
        // cs.
        Assert.Equal(PreMultColor.Transparent, bitmap.GetColor(2, 2));
        Assert.Equal(PreMultColor.Transparent, bitmap.GetColor(6, 2));
    }

    [Fact]
    public void ChannelElementsFillTheTimeSlicesWithHeadsAndTails()
    {
        // 20 slices a second over 200 cs gives the 40 slices checked below.
        var tsm = new TimeSliceMaster(20, 10, 5, 4) { TotalCentiseconds = 200 };

        Sweep().ToChannelElements(Layout(), NotDmx, tsm, 0, new Random(1));

        // 20 slices a second: slice 10 is 50 cs, when element 5's head is lit.
        Assert.Equal(45, tsm.GetColor(10, 5, 2).Red);
        // Column 6 is still dark because its element starts at 60 cs.
        Assert.True(tsm.GetColor(10, 6, 2).IsZero);
        // Element 5's tail starts at 60 cs and is half way at 70 cs (slice 14).
        Assert.Equal(White.ToString(), tsm.GetColor(12, 5, 2).ToString());
        Assert.Equal("R=50 G=50 B=50 W=100", tsm.GetColor(14, 5, 2).ToString());
        Assert.Equal(40, tsm.SliceCount);
        // Slice 99 lies past the 40 slices and reads as zero.
        Assert.True(tsm.GetColor(99, 5, 2).IsZero);
    }

    [Theory]
    [InlineData(TailEffectStyle.Shimmer)]
    [InlineData(TailEffectStyle.Twinkle)]
    public void ShimmerGatesWholePixelsAndTwinkleSingleChannels(TailEffectStyle style)
    {
        // At 100 slices a second, slice numbers equal centiseconds.
        var tsm = new TimeSliceMaster(100, 10, 5, 4) { TotalCentiseconds = 300 };
        // A 150 cs tail ending in White keeps the tail color constant, so any change in a channel
        // comes from the effect. The fixed seed makes the pattern repeatable.
        Sweep(tail: 150, style: style, tailEnd: White).ToChannelElements(Layout(), NotDmx, tsm, 0, new Random(7));

        // The tail stays white: each channel is on or off in turn, and only twinkle mixes them.
        var tail = Enumerable.Range(30, 140).Select(slice => tsm.GetColor(slice, 1, 0)).ToList();
        Assert.All(tail, c => Assert.All(c.Bytes, b => Assert.True(b is 0 or 100)));
        Assert.All(Enumerable.Range(0, 4), channel =>
        {
            Assert.Contains(tail, c => c.Bytes[channel] == 0);
            Assert.Contains(tail, c => c.Bytes[channel] == 100);
        });
        // A slice counts as mixed when its four channels are not all equal, which shimmer's
        // whole-pixel gating never produces.
        var mixed = tail.Any(c => c.Bytes.Distinct().Count() > 1);
        Assert.Equal(style == TailEffectStyle.Twinkle, mixed);
    }

    [Fact]
    public void AccelerationBendsTheTimingOfTheSteps()
    {
        // With no acceleration, step 5 of 20 maps to 250, a quarter of 1000. A step past the total
        // gives 1000, and a total of 0 gives 0.
        Assert.Equal(250, Acceleration.Instance.GetTimeDistortion(0, 5, 20));
        Assert.True(Acceleration.Instance.GetTimeDistortion(10, 5, 20) > 250);
        Assert.Equal(1000, Acceleration.Instance.GetTimeDistortion(-10, 30, 20));
        Assert.Equal(0, Acceleration.Instance.GetTimeDistortion(3, 5, 0));

        Assert.Equal(50, Sweep().MorphElements[5].StartTime);
        // Positive acceleration delays the middle steps and negative acceleration advances them.
        Assert.True(Sweep(acceleration: 10).MorphElements[5].StartTime > 50);
        Assert.True(Sweep(acceleration: -10).MorphElements[5].StartTime < 50);
        // Out-of-range accelerations are clamped to the last table.
        Assert.Equal(Sweep(acceleration: 10).MorphElements[5].StartTime, Sweep(acceleration: 99).MorphElements[5].StartTime);
        // The last element still ends at 100 cs, so acceleration reshapes the timing without
        // changing the overall duration.
        Assert.Equal(100, Sweep(acceleration: 10).MorphElements[9].EndTime);
    }

    [Fact]
    public void ClipLimitsAreFlooredAndCappedAndAManualClipKeepsColumnsOut()
    {
        // The clip deliberately reaches past the layout on every side except low y.
        var clip = new ClipRectangleType(new SKPointI(-3, 2), new SKPointI(40, 70), true);

        Layout(visualization: true, wrapAround: true).GetClipLimits(clip, NotDmx, true, out var lowX, out var lowY, out var highX, out var highY);
        // Low x is floored to 0. High y is capped at the 5 physical pixels, and high x is capped
        // at 20 with visualization and wraparound on.
        Assert.Equal((0, 2, 20, 5), (lowX, lowY, highX, highY));
        // Without those flags, high x is capped at the 10 sequence rows instead.
        Layout().GetClipLimits(clip, NotDmx, true, out _, out _, out highX, out _);
        Assert.Equal(10, highX);

        var tsm = new TimeSliceMaster(20, 10, 5, 4) { TotalCentiseconds = 200 };
        var columns = new ClipRectangleType(new SKPointI(3, 0), new SKPointI(6, 5), true);
        // A zero tail leaves only heads, and the clip keeps columns 3 to 6.
        Sweep(tail: 0, clip: columns).ToChannelElements(Layout(), NotDmx, tsm, 0, new Random(1));
        Assert.False(tsm.GetColor(10, 5, 0).IsZero);
        // Element 7's head is lit at 70 cs (slice 14), but column 7 lies outside the clip, so it
        // stays dark.
        Assert.True(tsm.GetColor(14, 7, 0).IsZero);
    }
}
