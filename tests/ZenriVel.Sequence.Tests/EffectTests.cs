/*
 * Renders each registered effect into a small buffer from a 'Name:palette:parameters' spec and
 * checks where light lands. Further tests cover falling back to None, holding a frame,
 * round-tripping spec strings and caching parameters. The helpers parse a spec into an
 * EffectsAndBuffer, render ticks from 0 upward in order, and read pixels back row by row from the
 * bottom row up.
 */
namespace ZenriVel.Sequence.Tests;

public class EffectTests
{
    /// <summary>
    /// String2Parms reads the spec and places the effect over ticks 0 to the given tick count.
    /// </summary>
    private static EffectsAndBuffer Generator(string spec, int width = 20, int height = 20, int ticks = 200)
    {
        var generator = new EffectsAndBuffer(new EffectBufferClass(width, height));
        generator.String2Parms(spec, 0, ticks);
        return generator;
    }

    /// <summary>
    /// Ticks are rendered one after another from 0, because the twinkle, hold and audio history
    /// tests rely on each frame following the one before. Audio is passed through as given, which
    /// is null when the test supplies none.
    /// </summary>
    private static EffectsAndBuffer Run(string spec, int renders, int width = 20, int height = 20, IAudioEffectData? audio = null)
    {
        var generator = Generator(spec, width, height);
        for (var tick = 0; tick < renders; tick++)
        {
            generator.Render(tick, audio!);
        }

        return generator;
    }

    private static List<PreMultColor> Row(EffectsAndBuffer generator, int y) =>
        Enumerable.Range(0, generator.EffectBuffer.Width).Select(x => generator.EffectBuffer.GetColor(x, y)).ToList();

    /// <summary>
    /// Rows come in order from y 0, so whole frames can be compared for equality.
    /// </summary>
    private static List<PreMultColor> Pixels(EffectsAndBuffer generator) =>
        Enumerable.Range(0, generator.EffectBuffer.Height).SelectMany(y => Row(generator, y)).ToList();

    private static int Lit(EffectsAndBuffer generator) => Pixels(generator).Count(c => c.A > 0);

    [Theory]
    [InlineData("original")]
    [InlineData("fire2")]
    public void FireFromTheBottomLightsTheBottomRowsAndNotTheTop(string style)
    {
        // The four T/F flags pick the burning sides. FFFT is the bottom, since the theory below
        // maps TFFF, FTFF and FFTF to left, right and top. After 40 ticks the bottom row should be
        // fully opaque and the top ten rows still dark.
        var generator = Run($"Fire:FFFF0000,1:20,0,FFFT,{style},4,100", 40, height: 40);

        Assert.All(Row(generator, 0), c => Assert.Equal(255, c.A));
        Assert.All(Enumerable.Range(30, 10), y => Assert.All(Row(generator, y), c => Assert.Equal(0, c.A)));
    }

    [Theory]
    [InlineData("original", "TFFF")]
    [InlineData("fire2", "FTFF")]
    [InlineData("fire2", "FFTF")]
    public void FireBurnsFromTheSideItIsGiven(string style, string sides)
    {
        var generator = Run($"Fire:FFFF0000,1:20,0,{sides},{style},4,100", 40, width: 40, height: 40);
        var buffer = generator.EffectBuffer;
        // Left, right or top edge, and the opposite edge.
        (int x, int y)[] hot = sides switch { "TFFF" => [(0, 20)], "FTFF" => [(39, 20)], _ => [(20, 39)] };
        (int x, int y)[] cold = sides switch { "TFFF" => [(39, 20)], "FTFF" => [(0, 20)], _ => [(20, 0)] };

        // y 39 is the top row, so for FFTF the hot point is on the top edge and the cold point is
        // on the bottom edge.
        Assert.All(hot, p => Assert.Equal(255, buffer.GetColor(p.x, p.y).A));
        Assert.All(cold, p => Assert.Equal(0, buffer.GetColor(p.x, p.y).A));
        // With no side set, nothing lights at all.
        Assert.Equal(0, Lit(Run($"Fire:FFFF0000,1:20,0,FFFF,{style},4,100", 5)));
    }

    [Theory]
    [InlineData("twinkle", "random")]
    [InlineData("pulse", "random")]
    [InlineData("flash", "random")]
    [InlineData("solid", "random")]
    [InlineData("sparkle", "random")]
    [InlineData("twinkle", "interval")]
    [InlineData("pulse", "interval")]
    [InlineData("flash", "interval")]
    [InlineData("solid", "interval")]
    [InlineData("sparkle", "interval")]
    public void TwinkleLightsPixelsInPaletteColoursMoreAtHigherDensity(string mode, string layout)
    {
        // Adds up lit pixels over 60 frames. On every frame it also checks that each lit pixel is
        // red or blue at some intensity, with no green and never both red and blue.
        int LitOverTime(int density)
        {
            var generator = Generator($"Twinkle:FFFF0000,1;FF0000FF,1:50,{density},{mode},{layout},0,255");
            var lit = 0;
            for (var tick = 0; tick < 60; tick++)
            {
                generator.Render(tick, null!);
                var pixels = Pixels(generator).Where(c => c.A > 0).ToList();
                // Red or blue, at any intensity.
                Assert.All(pixels, c => Assert.True(c.G == 0 && (c.R == 0 || c.B == 0)));
                lit += pixels.Count;
            }

            return lit;
        }

        var few = LitOverTime(20);
        Assert.True(few > 0);
        // At density 80, more than twice as many pixel-frames must light as at density 20, for
        // every mode and layout.
        Assert.True(LitOverTime(80) > few * 2);
    }

    [Fact]
    public void TwinkleKeepsItsFrameWhenTheSameTickIsRenderedAgain()
    {
        // After ticks 0 to 29, rendering tick 29 again must leave the frame unchanged, while the
        // next tick, 30, must move it on.
        var generator = Run("Twinkle:FFFF0000,1:50,60,twinkle,random,0,255", 30);
        var frame = Pixels(generator);

        generator.Render(29, null!);
        Assert.Equal(frame, Pixels(generator));
        generator.Render(30, null!);
        Assert.NotEqual(frame, Pixels(generator));
    }

    [Fact]
    public void SnowflakesPileUpAtTheBottomWithAccumulation()
    {
        // The two specs differ only in their last value, 50 against 0.
        var piled = Run("Snowflakes:FFFFFFFF,1;FF0000FF,1:20,0,0,50,50", 150);
        var bare = Run("Snowflakes:FFFFFFFF,1;FF0000FF,1:20,0,0,50,0", 150);

        // The pile is colour 0 and at most half the height deep.
        Assert.All(Enumerable.Range(0, 5), y => Assert.All(Row(piled, y), c => Assert.Equal(PreMultColor.White, c)));
        // Row 15 is not full, so the pile stops short of the upper rows. Without the pile even row
        // 0 has gaps, yet white flakes still fall.
        Assert.True(Row(piled, 15).Count(c => c.A > 0) < 20);
        Assert.True(Row(bare, 0).Count(c => c.A > 0) < 20);
        Assert.Contains(Pixels(bare), c => c == PreMultColor.White);
    }

    [Fact]
    public void SpiralPaintsItsArmsInThePalettesColours()
    {
        var colours = new[] { SKColors.Red, SKColors.Lime, SKColors.Blue }.Select(c => new PreMultColor(c)).ToList();
        var generator = Run("ArchimedesSpiral:FFFF0000,1;FF00FF00,1;FF0000FF,1:0,0,12,1,10,100,False,False", 1, 40, 40);
        // Keeps opaque pixels with exactly two channels at 0, which are the pure palette
        // primaries, and drops blended ones.
        var solid = Pixels(generator).Where(c => c.A == 255 && (c.R == 0 ? 1 : 0) + (c.G == 0 ? 1 : 0) + (c.B == 0 ? 1 : 0) == 2).ToList();

        Assert.All(colours, colour => Assert.True(solid.Count(c => c == colour) > 100));
        // More than 1200 of the 1600 pixels must be pure palette colours.
        Assert.True(solid.Count > 1200);
        var highlighted = Run("ArchimedesSpiral:FFFF0000,1;FF00FF00,1;FF0000FF,1:0,0,12,1,10,100,True,False", 1, 40, 40);
        // Setting the seventh value to True must produce near-white pixels.
        Assert.Contains(Pixels(highlighted), c => c.R > 200 && c.G > 200 && c.B > 200);
    }

    [Fact]
    public void AudioSpectrumRisesAtTheTonesFrequency()
    {
        // 20 log-spaced columns over 40..3000 Hz; the 440 Hz tone falls in column 11.
        var generator = Run("Audio:FFFF0000,1;FF0000FF,1:0,R40R3000,bottom,vertically,spectrum,False,False", 1, audio: new TestAudio(440, 8));
        // Each column's height is its count of lit pixels.
        var heights = Enumerable.Range(0, 20).Select(x => Enumerable.Range(0, 20).Count(y => generator.EffectBuffer.GetColor(x, y).A > 0)).ToList();

        Assert.Equal(11, heights.IndexOf(heights.Max()));
        Assert.Equal(20, heights[11]);
        // The highest column, far above the tone, still shows one row. Without audio data nothing
        // lights at all.
        Assert.Equal(1, heights[19]);
        Assert.Equal(0, Lit(Run("Audio:FFFF0000,1:0,R40R3000,bottom,vertically,spectrum,False,False", 1)));
    }

    [Fact]
    public void AudioWaveformScrollsThePowerHistory()
    {
        var generator = Run("Audio:FFFF0000,1;FF0000FF,1:0,R40R3000,bottom,vertically,wave_fill,False,False", 3, audio: new TestAudio(440, 0.5));

        // Power 0.5 fills ten of twenty rows in each of the three columns rendered so far.
        Assert.All(Enumerable.Range(0, 3), x => Assert.Equal(11, Enumerable.Range(0, 20).Count(y => generator.EffectBuffer.GetColor(x, y).A > 0)));
        // Columns 3 to 19 have not been reached after three ticks, so their bottom pixel is still
        // empty.
        Assert.All(Enumerable.Range(3, 17), x => Assert.Equal(0, generator.EffectBuffer.GetColor(x, 0).A));
        // The rendered columns are not all alike: column 0's bottom pixel must be more opaque than
        // column 2's.
        Assert.True(generator.EffectBuffer.GetColor(0, 0).A > generator.EffectBuffer.GetColor(2, 0).A);
    }

    [Fact]
    public void NoneClearsAndAnUnknownEffectFallsBackToNone()
    {
        // Fire from the bottom must light something after five ticks, so that the later clearing
        // can be seen.
        var generator = Run("Fire:FFFF0000,1:50,0,FFFT,original,4,100", 5);
        Assert.True(Lit(generator) > 0);

        // An effect whose factory returns null falls back to None, which reports IsNone and leaves
        // the buffer empty.
        generator.StartEffect(new EffectInfo("Ghost", () => null!), 5, 10);
        generator.Render(5, null!);

        Assert.True(generator.IsNone);
        Assert.Equal(0, Lit(generator));
    }

    [Fact]
    public void HoldKeepsTheLastFrameAndAChangedSpecAfterItStartsOver()
    {
        const string palette = "FFFF0000,1;FF00FF00,1;FF0000FF,1";
        var spiral = EffectCollection.Instance.EffectTypes["ArchimedesSpiral"];
        var hold = new EffectParms(EffectCollection.Instance.EffectTypes["Hold"], [], "");
        // Builds a spiral spec whose third value varies; only that value differs between the two
        // cases below.
        EffectParms Spiral(string speed) => new(spiral, ["0", "0", speed, "1", "10", "100", "False", "False"], palette);

        // Renders ten spiral frames, then Hold for ticks 10 to 20, then the next spec from tick
        // 20. It returns the frame after the switch, with every pixel that matches the first
        // spiral frame made transparent.
        List<PreMultColor> AfterHold(EffectParms next)
        {
            var generator = new EffectsAndBuffer(new EffectBufferClass(30, 30));
            generator.SetEffectParms(Spiral("40"), 0, 10);
            generator.Render(0, null!);
            var first = Pixels(generator);
            for (var tick = 1; tick < 10; tick++)
            {
                generator.Render(tick, null!);
            }

            var last = Pixels(generator);
            generator.SetEffectParms(hold, 10, 20);
            generator.Render(15, null!);
            // Hold, rendered half-way through its span, must keep the last spiral frame, and that
            // frame must already differ from the first.
            Assert.Equal(last, Pixels(generator));
            Assert.NotEqual(first, last);

            generator.SetEffectParms(next, 20, 30);
            generator.Render(20, null!);
            return [.. Pixels(generator).Zip(first, (now, start) => now == start ? PreMultColor.Transparent : now)];
        }

        // The same spec carries on turning; a changed one starts again from the first frame.
        Assert.Contains(AfterHold(Spiral("40")), c => c.A > 0);
        // Speed 41 is a different spec, so the spiral starts over and its first frame matches the
        // original first frame pixel for pixel.
        Assert.All(AfterHold(Spiral("41")), c => Assert.Equal(0, c.A));
    }

    [Fact]
    public void EffectStringsRoundTripAndBadOnesThrow()
    {
        const string spec = "Fire:FFFF0000,1;FF00FF00,FF0000FF,0:60,10,FFFT,fire2,-4,80";
        var generator = Generator(spec);

        // The round trip must keep a palette entry that has both a start and an end colour with
        // flag 0, and the negative value -4.
        Assert.Equal(spec, generator.Parms2String());
        Assert.Equal("Fire", generator.GetEffectParms().Effect.Description);
        // An unknown effect name and a spec with no parameter section must both throw a plain
        // Exception; Assert.Throws demands that exact type.
        Assert.Throws<Exception>(() => generator.String2Parms("Nope:FFFF0000,1:1", 0, 10));
        Assert.Throws<Exception>(() => generator.String2Parms("Fire:FFFF0000,1", 0, 10));
        Assert.Equal("Archimedes Spiral", EffectCollection.Instance.EffectTypes["ArchimedesSpiral"].Description);
        Assert.Equal(["None", "Hold", "Fire", "Twinkle", "Snowflakes", "ArchimedesSpiral", "Audio", "Sketch"], EffectCollection.Instance.EffectTypes.Keys);
    }

    [Fact]
    public void CachedParametersAreKeptPerEffectWhileCachingIsOn()
    {
        var generator = Generator("Fire:FFFF0000,1:60,10,FFFT,fire2,-4,80");
        var twinkle = EffectCollection.Instance.EffectTypes["Twinkle"];

        generator.StartEffect(twinkle, 0, 10);
        // With caching off, switching from Fire to Twinkle keeps nothing.
        Assert.False(generator.TryGetParms("Fire", out _));

        generator.CacheEffectParameters = true;
        // Fire is loaded again while caching is on. The next switch to Twinkle should then store
        // its parameters and palette under the name "Fire".
        generator.String2Parms("Fire:FFFF0000,1:60,10,FFFT,fire2,-4,80", 0, 10);
        generator.StartEffect(twinkle, 0, 10);
        Assert.True(generator.TryGetParms("Fire", out var cached));
        Assert.Equal(["60", "10", "FFFT", "fire2", "-4", "80"], cached.GetEffectParameters());
        Assert.Equal("FFFF0000,1", cached.PaletteString);
        // A null name finds nothing and does not throw.
        Assert.False(generator.TryGetParms(null!, out _));

        generator.CacheEffectParameters = false;
        // Turning caching off drops whatever was stored.
        Assert.False(generator.TryGetParms("Fire", out _));
    }
}
