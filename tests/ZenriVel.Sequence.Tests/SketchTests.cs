/*
 * Tests the Sketch effect's parameter text and what it draws. A sketch is a '~'-separated list of
 * items: a G item starts a group of fifteen space-separated fields, and each P item that follows
 * adds a path to that group, with a name, a mode, a tag and path data. Draw renders one frame into
 * a 40x40 buffer. Path coordinates run from 0 to 1 across the buffer, so y is turned into a buffer
 * row by counting from the bottom.
 */
namespace ZenriVel.Sequence.Tests;

public class SketchTests
{
    /// <summary>
    /// A group's fifteen fields: name, combine, stroke width, blur, dash on, dash off, progress,
    /// dash speed, chase, colours, chase length, fill, miter limit, pattern, line cap.
    /// </summary>
    private static string Group(string combine = "None", string stroke = "0", string progress = "100", string chase = "None", string colors = "FFFF0000-1",
        string chaseLength = "0", bool fill = false, string pattern = "None", string dashOn = "0", string dashOff = "0") =>
        $"GGroup {combine} {stroke} 0 {dashOn} {dashOff} {progress} 0 {chase} {colors} {chaseLength} {fill} 100 {pattern} Butt";

    /// <summary>
    /// The two spaces after the mode leave the path's tag empty.
    /// </summary>
    private static string Path(string data, string name = "Path") => $"P{name} Mix  {data}";

    /// <summary>
    /// Renders the sketch once on a 40x40 buffer; Skia's row r is the buffer's row 39 - r.
    /// </summary>
    private static EffectBufferClass Draw(params string[] items)
    {
        var generator = new EffectsAndBuffer(new EffectBufferClass(40, 40));
        // The sketch items sit in the third colon-separated section of the effect text, which
        // covers ticks 0 to 100 and is rendered at tick 0.
        generator.String2Parms($"Sketch:FFFFFFFF,1:{string.Join('~', items)},100,100,0,0,0,FFFF", 0, 100);
        generator.Render(0, null!);
        return generator.EffectBuffer;
    }

    private static List<PreMultColor> Row(EffectBufferClass buffer, int y) => Enumerable.Range(0, 40).Select(x => buffer.GetColor(x, y)).ToList();

    [Fact]
    public void ThumbnailSketchParsesIntoItsSevenGroupsAndDraws()
    {
        var generator = new EffectsAndBuffer(new EffectBufferClass(40, 40));
        generator.StartEffect(EffectCollection.Instance.EffectTypes["Sketch"], 0, 100);
        ((EffectBaseRALLEREX)generator.CurrentEffectObj).SetThumbnailParms();
        generator.Render(0, null!);
        var sketch = new ParmSketch();
        // Element 0 of the saved parms is the sketch text, which is parsed again here to inspect
        // its groups.
        sketch.FromString(generator.CurrentEffectObj.Parms2String()[0]);
        var groups = sketch.GroupNodes.ToList();

        Assert.Equal(Enumerable.Range(1, 7).Select(i => $"SVG {i}"), groups.Select(g => g.Name));
        Assert.All(groups, g => Assert.Equal((SketchGroup.CombineMode.Append, 1), (g.Combine.Value, g.Paths.Count())));
        Assert.Equal([true, true, true, false, false, false, false], groups.Select(g => g.IsFill.Value));
        Assert.Equal([0, 0, 0, 7, 1, 1, 1], groups.Select(g => g.StrokeWidth.StartValue));
        Assert.Equal("FFFFFFFF-1;FFFFBF00-1;FF0000FF-0", groups[0].Colors.ToString());
        Assert.Equal((SketchGroup.ColorPattern.Linear, SKStrokeCap.Round), (groups[3].Pattern.Value, groups[3].LineCap.Value));
        Assert.Equal(SketchMode.Mix, groups[6].Paths.Single().Mode);
        // More than 300 of the 1600 pixels must be drawn with some alpha.
        Assert.True(Enumerable.Range(0, 40).Sum(y => Row(generator.EffectBuffer, y).Count(c => c.A > 0)) > 300);
        Assert.Equal(1, generator.CurrentEffectObj.RecommendedThumbnailFrame);
    }

    [Fact]
    public void SketchTextRoundTrips()
    {
        // Percent escapes in names, every progress field, a second path with an empty tag, and a
        // last group with no paths and an empty colour field all have to survive the round trip.
        const string text = "GMy%20group Morph 3 2 10 5 S0S100S0.80S2.00S0.10 -20 Chase_Start_to_End FFFF0000-1;FF0000FF-FF00FF00-1 40 False 80 Radial Square"
            + "~PFirst Lines tag M0 0L1 1~PSecond%20one Smooth  M 0 1 C 0.5 0 0.5 1 1 0~GEmpty None 0 0 0 0 0 0 None  0 True 0 None Butt";
        var sketch = new ParmSketch();
        sketch.FromString(text);

        Assert.Equal(text, sketch.ToString());
        var group = sketch.GroupNodes.First();
        // S is the SlowStart mode, and the dash speed keeps its negative sign.
        Assert.Equal(("My group", IntRangeMode.SlowStart, -20, 2), (group.Name, group.Progress.Mode, group.DashSpeed.StartValue, group.Paths.Count()));
        Assert.Equal(("Second one", SketchMode.Smooth, ""), (group.Paths.Last().Name, group.Paths.Last().Mode, group.Paths.Last().Tag));
    }

    [Fact]
    public void FillsAndStrokesDrawWhereTheirPathsLie()
    {
        // The square covers x 4 to 16 and Skia rows 4 to 16, which are buffer rows 23 to 35. (10,
        // 29) is inside it, while (30, 10) and (10, 10) are outside.
        var fill = Draw(Group(fill: true), Path("M 0.1 0.1 L 0.4 0.1 L 0.4 0.4 L 0.1 0.4 Z"));
        Assert.Equal(new PreMultColor(SKColors.Red), fill.GetColor(10, 29));
        Assert.Equal(PreMultColor.Transparent, fill.GetColor(30, 10));
        Assert.Equal(PreMultColor.Transparent, fill.GetColor(10, 10));

        // y 0.7625 is Skia row 30.5 of 40, which is buffer row 9. Even stroke width 0 draws that
        // single row across the buffer.
        var stroke = Draw(Group(), Path("M 0 0.7625 L 1 0.7625"));
        Assert.All(Row(stroke, 9).Skip(1).Take(38), c => Assert.Equal(new PreMultColor(SKColors.Red), c));
        Assert.All(Row(stroke, 11), c => Assert.Equal(0, c.A));

        // Width 30 reaches row 13, four rows from the thin line at row 9.
        var wide = Draw(Group(stroke: "30"), Path("M 0 0.7625 L 1 0.7625"));
        Assert.Equal(255, wide.GetColor(20, 13).A);
    }

    [Fact]
    public void MorphHalfWayLiesBetweenTheTwoPaths()
    {
        // The paths sit at buffer rows 29 and 9. Half way, at y 0.5125, Skia row 20.5 maps to
        // buffer row 19, and neither end row is drawn.
        var buffer = Draw(Group(combine: "Morph", progress: "50"), Path("M 0 0.2625 L 1 0.2625"), Path("M 0 0.7625 L 1 0.7625"));

        Assert.Equal(255, buffer.GetColor(20, 19).A);
        Assert.Equal(0, buffer.GetColor(20, 29).A);
        Assert.Equal(0, buffer.GetColor(20, 9).A);
    }

    [Fact]
    public void ChaseTrimsThePathByProgress()
    {
        // At progress 50, Fill_Start_to_End draws only the left half of the line, and
        // Fill_End_to_Start draws only the right half.
        var half = Draw(Group(progress: "50", chase: "Fill_Start_to_End", chaseLength: "100"), Path("M 0 0.5125 L 1 0.5125"));
        Assert.Equal(255, half.GetColor(10, 19).A);
        Assert.Equal(0, half.GetColor(30, 19).A);

        var fromEnd = Draw(Group(progress: "50", chase: "Fill_End_to_Start", chaseLength: "100"), Path("M 0 0.5125 L 1 0.5125"));
        Assert.Equal(0, fromEnd.GetColor(10, 19).A);
        Assert.Equal(255, fromEnd.GetColor(30, 19).A);
    }

    [Fact]
    public void DashesTakeTheGroupsColoursInTurn()
    {
        // Dashes alternate with gaps along the row, and each dash takes the next group colour,
        // wrapping from blue back to red.
        var buffer = Draw(Group(colors: "FFFF0000-1;FF0000FF-1", dashOn: "10", dashOff: "10"), Path("M 0 0.5125 L 1 0.5125"));
        var row = Row(buffer, 19);

        Assert.Equal(new PreMultColor(SKColors.Red), row[2]);
        Assert.Equal(0, row[8].A);
        Assert.Equal(new PreMultColor(SKColors.Blue), row[14]);
        Assert.Equal(0, row[20].A);
        Assert.Equal(new PreMultColor(SKColors.Red), row[25]);
    }

    [Fact]
    public void LinearPatternShadesAlongThePath()
    {
        var buffer = Draw(Group(stroke: "30", colors: "FFFF0000-1;FF0000FF-1", pattern: "Linear"), Path("M 0 0.5 L 1 0.5"));

        Assert.True(buffer.GetColor(1, 19) is { R: > 240, B: < 15 });
        Assert.True(buffer.GetColor(20, 19) is { R: > 100 and < 155, B: > 100 and < 155 });
        Assert.True(buffer.GetColor(38, 19) is { R: < 15, B: > 240 });

        // An open path's gradient ends at its last point: a U turned on its side ends blue.
        var open = Draw(Group(colors: "FFFF0000-1;FF0000FF-1", pattern: "Linear"), Path("M 0.0625 0.1375 L 0.9375 0.1375 L 0.9375 0.8875 L 0.0625 0.8875"));
        Assert.True(open.GetColor(20, 34) is { R: > 240, B: < 15 });
        Assert.True(open.GetColor(3, 4) is { R: < 15, B: > 240 });
    }

    [Fact]
    public void PathsThatDoNotParseAreDropped()
    {
        var sketch = new ParmSketch();
        // This list holds a path before any group, bad path data, a path with too few fields, an
        // unknown mode, an unknown item letter and an empty item. Only "Good" is kept.
        sketch.FromString(string.Join('~', Path("M 0 0 L 1 1", "Orphan"), Group(), Path("M 0 0 L x y", "Bad"), Path("M 0 0 L 1 1", "Good"), "PShort Mix", "PMode Wavy  M 0 0 L 1 1", "X", ""));

        var group = Assert.Single(sketch.GroupNodes);
        Assert.Equal(["Good"], group.Paths.Select(p => p.Name));
        // When drawn, the bad path is skipped and the valid line still appears at row 19.
        Assert.Equal(255, Draw(Group(), Path("M 0 0 L x y", "Bad"), Path("M 0 0.5125 L 1 0.5125")).GetColor(20, 19).A);
    }
}
