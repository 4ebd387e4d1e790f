/*
 * Tests rectangle movement paths on a 100 x 50 area, loop-effect parsing and limits, tree-state
 * XML and cloning, and the reading of merge history, merge maps and store entries.
 * CalcRectMovement keeps its position both in the x and y passed by ref and in the movement
 * object. For that reason each movement test calls it repeatedly with the same object and pair of
 * variables.
 */
using System.Xml;

namespace ZenriVel.Sequence.Tests;

public class MiscTests
{
    private static readonly RenderParms Area = new(new RenderTime(100, 50));

    [Fact]
    public void RectangleSlidesLeftAcrossTheAreaAndWrapsAround()
    {
        var movement = new RectangleMovementPE();
        double x = 0, y = 0;
        SKPointI Next() => movement.CalcRectMovement(Area, 20, 10, RectangleMovementPE.RectangleMovement.left, 50, 0, 0, 0, ref x, ref y);

        // A new movement starts just outside the right edge, vertically centred.
        Assert.Equal(new SKPointI(100, 20), Next());
        // Speed 50 crosses the area plus the shape (120 px) in eight frames.
        Assert.Equal(new SKPointI(85, 20), Next());
        var positions = Enumerable.Range(0, 9).Select(_ => Next().X).ToList();
        // Each frame moves 15 px (120 / 8). After -35 the shape starts again just past the right
        // edge, at 100.
        Assert.Equal([70, 55, 40, 25, 10, -5, -20, -35, 100], positions);
    }

    [Fact]
    public void PeekabooRevealsHoldsHidesAndRepeats()
    {
        var movement = new RectangleMovementPE();
        double x = 0, y = 0;
        // A 20 x 8 shape peeks up from the bottom with a hold of two frames; only Y is returned.
        int Next(bool repeat = true) => movement.CalcRectMovement(Area, 20, 8, RectangleMovementPE.RectangleMovement.peekaboo_bottom, 50, 0, 0, 2, ref x, ref y, repeat: repeat).Y;

        // Revealing moves one eighth of the shape a frame; shown holds for two frames.
        var ys = Enumerable.Range(0, 22).Select(_ => Next()).ToList();
        // Y falls from 50 to 42 in eight 1 px steps (8 / 8), stays at 42 for two more frames, and
        // then climbs back.
        Assert.Equal([50, 49, 48, 47, 46, 45, 44, 43, 42, 42, 42, 43], ys.Take(12));
        Assert.Equal(50, ys[19]);
        Assert.Equal(50, ys[20]);
        // Hidden again by frame 18, the shape sits at 50 through frame 20 and starts rising at
        // frame 21.
        Assert.Equal(49, ys[21]);

        // Without repeat it stays hidden once done.
        movement = new RectangleMovementPE();
        var once = Enumerable.Range(0, 40).Select(_ => Next(repeat: false)).ToList();
        // With repeat off, the shape stays hidden at 50 from frame 18 onward.
        Assert.All(once.Skip(18), v => Assert.Equal(50, v));
    }

    [Fact]
    public void NoMovementCentresTheShapeAndBouncesIt()
    {
        var movement = new RectangleMovementPE();
        double x = 0, y = 0;
        var still = movement.CalcRectMovement(Area, 20, 10, RectangleMovementPE.RectangleMovement.none, 50, 10, 0, 0, ref x, ref y);
        // x 40 centres the 20-wide shape: (100 - 20) / 2.
        Assert.Equal(new SKPointI(40, 25), still);

        var heights = Enumerable.Range(0, 20).Select(_ => movement.CalcRectMovement(Area, 20, 10, RectangleMovementPE.RectangleMovement.none, 50, 0, 100, 0, ref x, ref y).Y).ToList();
        Assert.Equal(45, heights.Max());
        // With these settings, Y swings between -5 and 45.
        Assert.Equal(-5, heights.Min());
    }

    [Fact]
    public void LoopEffectParsesClampsAndDescribes()
    {
        Assert.True(LoopEffect.TryParse("3|25", out var loop));
        // A 25 percent modifier gives a speed ratio of 1.25.
        Assert.Equal((3, 25, 1.25), (loop.LoopCount, loop.SpeedModifierPercent, loop.SpeedRatio));
        Assert.Equal("3|25", loop.ToString());
        Assert.Equal("3+", loop.GridLabel);
        // The sign in the grid label follows the sign of the modifier.
        Assert.Equal("3-", new LoopEffect(3, -20).GridLabel);
        Assert.Equal("Loops: 3, Speed mod: 25%", loop.UserDescription);

        var clamped = new LoopEffect(150, -80);
        // The loop count is capped at 100 and the modifier at -50.
        Assert.Equal((100, -50), (clamped.LoopCount, clamped.SpeedModifierPercent));
        Assert.Equal("Loops: 1, Speed mod: none", new LoopEffect().UserDescription);
        Assert.Equal(50, LoopEffect.FromSpeedRatio(1.5));
        // Every whole percent from -50 to 100 must survive the trip to a ratio and back.
        Assert.All(Enumerable.Range(-50, 151), p => Assert.Equal(p, LoopEffect.FromSpeedRatio(LoopEffect.ToSpeedRatio(p))));
        Assert.False(LoopEffect.TryParse("x|1", out _));
        Assert.False(LoopEffect.TryParse("1|2|3", out _));
        // Non-numeric fields, three fields and an empty string are all refused.
        Assert.False(LoopEffect.TryParse("", out _));
    }

    [Fact]
    public void TreeStateWritesNestedXmlAndClonesIndependently()
    {
        var root = new TreeState("root", GridItemCategory.Root, true);
        var props = root.AddChild("p", GridItemCategory.Member_Props, true);
        props.AddChildren(["a", "b"], GridItemCategory.Channels, false);
        root.AddChild(new TreeState(null!, GridItemCategory.Channels, false));

        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            writer.WriteStartElement("Tree");
            root.WriteXmlChildren(writer);
            writer.WriteEndElement();
        }

        // Only the children are written. The expanded node carries expand="1", the others have no
        // expand attribute, and the null id is written as an empty id.
        Assert.Equal("<Tree><ViewMember id=\"p\" category=\"Member_Props\" expand=\"1\"><ViewMember id=\"a\" category=\"Channels\" /><ViewMember id=\"b\" category=\"Channels\" /></ViewMember><ViewMember id=\"\" category=\"Channels\" /></Tree>", text.ToString());
        // GetAll searches below the direct children, returning a and b under p before the null-id
        // sibling.
        Assert.Equal(["a", "b", null], root.GetAll(GridItemCategory.Channels).Select(t => t.Id));
        Assert.True(root.TryGetChild("p", out var found));
        Assert.Same(props, found);
        Assert.Same(props, root.GetChild(GridItemCategory.Member_Props));

        var copy = root.Clone();
        copy.GetChild("p").RemoveChildrenById(["a"]);
        // Clone copies deeply: removing a from the copy leaves the original with its two children.
        Assert.Equal(2, props.ChildCount);
        Assert.Equal(1, copy.GetChild("p").ChildCount);
        // HasChild looks only at direct children, so a, which sits under p, is not found from the
        // root.
        Assert.False(root.HasChild("a"));
    }

    [Fact]
    public void MotionPakHistoryRoundTripsAndTheMapFindsIds()
    {
        var when = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
        {
            new MotionPakMergeHistory("Pak", when, null!).WriteXML(writer);
        }

        using var reader = XmlReader.Create(new StringReader(text.ToString()));
        reader.MoveToContent();
        var read = MotionPakMergeHistory.ReadXML(reader);
        // The UTC kind survives the round trip, and the null app version reads back as empty.
        Assert.Equal(("Pak", when, DateTimeKind.Utc, ""), (read.Name, read.MergeDate, read.MergeDate.Kind, read.AppVersion));

        using var bare = XmlReader.Create(new StringReader("<MotionPak />"));
        bare.MoveToContent();
        // An element without attributes reads as an empty name and DateTime.MinValue.
        Assert.Equal(("", DateTime.MinValue), (MotionPakMergeHistory.ReadXML(bare).Name, MotionPakMergeHistory.ReadXML(bare).MergeDate));

        var map = new MotionPakMergeMap();
        map.AddMapEntry("base1", "pak1");
        map.AddMapEntry("base1", "pak2");
        // A second entry for the same base id replaces the first one rather than adding another.
        Assert.Equal((1, "pak2"), (map.Count, map.GetMotionPakId("base1")));
        Assert.Null(map.GetMotionPakId(""));
        Assert.Null(map.GetMotionPakId("other"));
        map.ClearMap();
        Assert.Equal(0, map.Count);
    }

    [Fact]
    public void StoreInfoKeepsPartsAndOnlyUnitsOnKnownNetworks()
    {
        const string entry = """
            <Entry previewFile="p.xml" mptag="tag" propName="Arch" propDescription="An arch">
              <PropPart partid="part1" />
              <PropPart partid="" />
              <MPID MPN="1" MPID="0A" SNI="2" SUID="F0" unitDescription="good" />
              <MPID MPN="4" MPID="0A" SNI="2" SUID="0B" unitDescription="network too high" />
              <MPID MPN="1" MPID="F1" SNI="2" SUID="0B" unitDescription="unit too high" />
              <MPID MPN="1" MPID="0A" SNI="2" SUID="0B" />
            </Entry>
            """;
        var info = new MotionPakStoreInfo();
        using var reader = XmlReader.Create(new StringReader(entry));

        info.ReadXmlEntry(reader);

        Assert.Equal(("p.xml", "tag", "Arch", "An arch"), (info.PreviewFile, info.Tag, info.Name, info.Description));
        // The part with an empty id is dropped.
        Assert.Equal(["part1"], info.PartTags);
        var prop = Assert.Single(info.Props);
        // Only the first MPID element is kept. Its hex ids 0A and F0 are read as 10 and 240, and
        // its description is what ToString returns.
        Assert.Equal((1, 10, 2, 240, "good"), (prop.PublishedNetwork, prop.PublishedUnitId, prop.SuggestedNetwork, prop.SuggestedUnitId, prop.ToString()));
    }
}
