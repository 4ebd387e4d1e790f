/*
 * Tests how parameter types read and write their text forms. ParmStartStop text repeats a mode
 * letter before the start and end values and before the optional transition end, oscillation
 * frequency and transition start fields. HalfWay gives a timing of 0.5 of the way through the
 * effect, at which those modes are evaluated. The other parms must write back exactly the text
 * they read, and a separate test checks how each one corrects bad, empty or out-of-range input.
 */
namespace ZenriVel.Sequence.Tests;

public class ParmTests
{
    /// <summary>
    /// Tick 4 of a 10-tick effect: time ratio 0.5, effect time 200 ms.
    /// </summary>
    private static RenderTime HalfWay(IAudioEffectData? audio = null)
    {
        // RenderTime takes a width and a height; 1x1 is enough because only timing and audio
        // matter here.
        var time = new RenderTime(1, 1) { AudioData = audio };
        time.SetTickRange(0, 10);
        time.AbsoluteTick = 4;
        return time;
    }

    [Fact]
    public void StartStopReadsItsTextFormsAndWritesThemBack()
    {
        var parm = new ParmStartStop("Height", 0, 100);

        parm.FromString("37");
        Assert.Equal((IntRangeMode.Locked, 37, 37), (parm.Mode, parm.StartValue, parm.EndValue));
        Assert.Equal("37", parm.ToString());

        // Given only start and end, the written form adds the defaults: transition end 1.00,
        // frequency 2.00 and transition start 0.00.
        parm.FromString("R10R50");
        Assert.Equal((IntRangeMode.Linear, 10, 50), (parm.Mode, parm.StartValue, parm.EndValue));
        Assert.Equal("R10R50R1.00R2.00R0.00", parm.ToString());

        // The fields after the two values are transition end 0.60, frequency 3.50 and transition
        // start 0.20, in that order.
        parm.FromString("H0H100H0.60H3.50H0.20");
        Assert.Equal((IntRangeMode.LinearHold, 0.2, 0.6, 3.5), (parm.Mode, parm.TransitionStart, parm.TransitionEnd, parm.OscillationFrequency));
        Assert.Equal("H0H100H0.60H3.50H0.20", parm.ToString());
    }

    [Theory]
    [InlineData("37", 37)]
    [InlineData("R0R100", 50)]
    [InlineData("A0A100", 25)]
    [InlineData("S0S100", 14)]
    [InlineData("F0F100", 86)]
    [InlineData("E0E100", 100)]
    [InlineData("B0B100", 100)]
    [InlineData("C0C100C0.40", 100)]
    [InlineData("C0C100C0.60", 0)]
    [InlineData("O0O100", 21)]
    [InlineData("D0D100", 43)]
    [InlineData("T0T100", 20)]
    [InlineData("H0H100H0.60H2.00H0.20", 33)]
    public void EveryModeGivesItsValueHalfWayThrough(string text, int expected)
    {
        // R runs linearly, so ratio 0.5 gives 50. A follows audio power, so 0.25 of 100 gives 25.
        // C jumps to the end value once the ratio passes its third field, so 0.40 gives 100 and
        // 0.60 gives 0.
        var parm = new ParmStartStop("Value", 0, 100);
        parm.FromString(text);

        // The test's tone has amplitude 0.25, so audio power reads 0.25.
        Assert.Equal(expected, parm.GetValue(HalfWay(new TestAudio(440, 0.25))));
    }

    [Fact]
    public void StartStopClampsValuesTransitionsAndFrequency()
    {
        var parm = new ParmStartStop("Value", 0, 100);

        // Every field is out of range. Start -20 clamps to 0, end 500 clamps to 100, transition
        // end 5.00 clamps to 1.0, and frequency 0 rises to 0.01.
        parm.FromString("O-20O500O5.00O0.00O-1");
        Assert.Equal((0, 100, 1.0, 0.01), (parm.StartValue, parm.EndValue, parm.TransitionEnd, parm.OscillationFrequency));

        // Text that does not parse leaves the value as it was.
        parm.FromString("Rx");
        // The O letter read above is SineWave, and it is still the mode after the failed parse.
        Assert.Equal(IntRangeMode.SineWave, parm.Mode);

        // Linear from 0 to 80 at ratio 0.5 gives 40, and GetValue01 divides that by the parm's
        // 0-to-100 span to get 0.4.
        parm.SetLinearMode(0, 80);
        Assert.Equal(0.4, parm.GetValue01(HalfWay()), 3);
    }

    /// <summary>
    /// Each pair is text that the parm must write back unchanged. Strings are percent-escaped, so
    /// %20 is a space and %3B is a semicolon.
    /// </summary>
    public static TheoryData<IParm, string> RoundTrips => new()
    {
        { new ParmBool("On"), "True" },
        { new ParmDecimal("Amount", 0, 10, 2), "1.25" },
        { new ParmString("Text"), "a%20b%3Bc" },
        { new ParmStringArray("Pick", ["a", "b", "c"]), "2" },
        { new ParmEnum<IntRangeMode>("Mode"), "SineWave" },
        { new ParmSides("Sides"), "TFTF" },
        { new ParmRange("Freq", 40, 3000, 10, true), "R100R200" },
        { new ParmMorphPoints(), "0/0/0/100/100/0/100/100" },
        { new ParmColors(), "FFFF0000-1;FF00FF00-FF0000FF-0" },
    };

    [Theory]
    [MemberData(nameof(RoundTrips))]
    public void ParmTextRoundTrips(IParm parm, string text)
    {
        parm.FromString(text);

        Assert.Equal(text, parm.ToString());
    }

    [Fact]
    public void OtherParmsApplyTheirRules()
    {
        var range = new ParmRange("Range", 0, 100, 10, false);
        // The end 35 is raised to 40, so the two values stay 10 apart.
        range.FromString("R30R35");
        Assert.Equal("R30R40", range.ToString());
        range.FromString("");
        Assert.Equal("R0R100", range.ToString());
        var bounded = new ParmRange("Range", 5, 100, 10, false);
        // Each value that fails to parse falls back to its own bound of the range, independently
        // of the other value.
        bounded.FromString("RaRb");
        Assert.Equal("R5R100", bounded.ToString());
        bounded.FromString("R20Rb");
        Assert.Equal("R20R100", bounded.ToString());

        var sides = new ParmSides("Sides");
        // A single T sets only Left; the missing fields read false, and the origin becomes (0,
        // 0.5).
        sides.FromString("T");
        Assert.Equal((true, false, 0f, 0.5f), (sides.Left, sides.Right, sides.OriginX, sides.OriginY));
        // Null text turns all four sides on.
        sides.FromString(null);
        Assert.Equal("TTTT", sides.ToString());

        var points = new ParmMorphPoints();
        // Three numbers where eight are expected reset every point to zero.
        points.FromString("1/2/3");
        Assert.Equal("0/0/0/0/0/0/0/0", points.ToString());

        var nonBlank = new ParmStringNonBlank("Name", "none");
        // %20 decodes to a space, which counts as blank, so the fallback given to the constructor
        // is kept.
        nonBlank.FromString("%20");
        Assert.Equal("none", nonBlank.Value);

        var choice = new ParmEnum<IntRangeMode>("Mode");
        // Lower-case text does not match the enum name, so the value stays Locked.
        choice.FromString("sinewave");
        Assert.Equal(IntRangeMode.Locked, choice.Value);

        var colors = new ParmColors();
        // Default colours give red at index 0 and white past the end.
        Assert.Equal(SKColors.Red, colors.GetColor(0, 0.5));
        Assert.Equal(SKColors.White, colors.GetColor(1, 0.5));
    }
}
