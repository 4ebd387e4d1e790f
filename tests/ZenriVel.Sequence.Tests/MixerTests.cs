/*
 * Mixes two Twinkle effects on a prop's buffer and checks the mixed colour for each mix type,
 * sparkle setting and brightness mode. Further tests cover resizing the prop, copying and swapping
 * the grid effect, and the preview XML written for props and groups. Each mixer is bound to a prop
 * with a whole-buffer subregion, given an EffectMixParms over ticks 0 to 100, and rendered once
 * with DoTick before any colour is read. Colours are compared as ARGB hex strings from ToString.
 */
using System.Drawing;
using System.Xml;
using System.Xml.Linq;
using ZenriVel.DotNetShared;
using ZenriVel.Preview;

namespace ZenriVel.Sequence.Tests;

public class MixerTests
{
    private const string Red = "FFFF0000";
    private const string Blue = "FF0000FF";

    // Left: solid red everywhere. Right: blue in the odd columns only.
    private static readonly EffectParms Left = Spec("Twinkle:FFFF0000,1:50,100,solid,random,0,255");
    private static readonly EffectParms Right = Spec("Twinkle:FF0000FF,1:50,50,solid,interval,0,255");

    /// <summary>
    /// Splits 'Name:palette:parameters', looks the effect type up by name, and passes on the
    /// comma-separated values and the palette text.
    /// </summary>
    private static EffectParms Spec(string text)
    {
        var parts = text.Split(':');
        return new EffectParms(EffectCollection.Instance.EffectTypes[parts[0]], parts[2].Split(','), parts[1]);
    }

    private static PropClass Prop(int width = 10, int height = 10, string name = "Arch") => new() { Name = name, BufferWi = width, BufferHt = height };

    /// <summary>
    /// Manual brightness 20 leaves colours at full strength, so most tests read unscaled values.
    /// </summary>
    private static EffectsAndBufferMix Mixer(MixType mixType, string percent = "50", string sparkle = "0", MixBrightnessMode mode = MixBrightnessMode.manual, int brightness = 20, PropClass? prop = null)
    {
        var mixer = new EffectsAndBufferMix();
        mixer.SetPropOrGroup(prop ?? Prop(), new SubregionDef());
        mixer.SetGridEffect(new EffectMixParms(mixType, percent, sparkle, mode, brightness, Left, Right), 0, 100);
        mixer.DoTick(0, null!);
        return mixer;
    }

    private static string Mixed(EffectsAndBufferMix mixer, int x, int y) => mixer.GetMixedColor(MixChannel.mixed, x, y).ToString();

    [Fact]
    public void MixerMixesTwoEffectsOnAPropsBuffer()
    {
        var mixer = Mixer(MixType.Mix_Maximum);

        Assert.Equal(Red, mixer.GetMixedColor(MixChannel.left, 1, 3).ToString());
        Assert.Equal(Blue, mixer.GetMixedColor(MixChannel.right, 1, 3).ToString());
        // In an odd column red and blue are both present, and taking the maximum of each channel
        // gives magenta.
        Assert.Equal("FFFF00FF", Mixed(mixer, 1, 3));
        Assert.Equal(Red, Mixed(mixer, 2, 3));
        // x 10 is past the 10-wide buffer and reads as transparent.
        Assert.Equal("00000000", Mixed(mixer, 10, 3));
        Assert.Equal("Twinkle + Twinkle+Mix_Maximum", mixer.UserDescription());
    }

    /// <summary>
    /// Each row names one point on each side of a rule at a 50 percent mix; odd columns carry red
    /// and blue, even columns red only. Mix_Average gives 7F red and 7F blue at full alpha at odd
    /// (1, 0), and half-alpha red, 7F7F0000, at even (0, 0). For the types named by sides or
    /// regions, the red left effect takes the part named first. For example, Mix_Bottom_Top has red
    /// at y 4 and blue at y 5, with y 0 at the bottom.
    /// </summary>
    [Theory]
    [InlineData(MixType.Mix_Average, 1, 0, "FF7F007F", 0, 0, "7F7F0000")]
    [InlineData(MixType.Mix_Overlay, 1, 0, "FF7F007F", 0, 0, Red)]
    [InlineData(MixType.Mix_Alpha_Blend, 1, 0, "FF7F0080", 0, 0, "7F7F0000")]
    [InlineData(MixType.Mix_Rt_Hides_Lt, 1, 0, "00000000", 0, 0, Red)]
    [InlineData(MixType.Mix_Rt_Reveals_Lt, 1, 0, Red, 0, 0, "00000000")]
    [InlineData(MixType.Mix_Maximum, 1, 0, "FFFF00FF", 0, 0, Red)]
    [InlineData(MixType.Mix_Bottom_Top, 1, 4, Red, 1, 5, Blue)]
    [InlineData(MixType.Mix_Left_Right, 3, 0, Red, 5, 0, Blue)]
    [InlineData(MixType.Mix_Vcenter_Edges, 5, 0, Red, 1, 0, Blue)]
    [InlineData(MixType.Mix_Hcenter_Edges, 1, 5, Red, 1, 1, Blue)]
    [InlineData(MixType.Mix_Center_Edges, 5, 5, Red, 1, 5, Blue)]
    [InlineData(MixType.Mix_Odd_Even_Columns, 0, 0, Red, 1, 0, Blue)]
    [InlineData(MixType.Mix_Odd_Even_Rows, 1, 0, Red, 1, 1, Blue)]
    [InlineData(MixType.Overlay_From_Top, 1, 7, Red, 1, 2, Blue)]
    [InlineData(MixType.Overlay_From_Bottom, 1, 2, Red, 1, 7, Blue)]
    [InlineData(MixType.Overlay_From_Left, 1, 0, Red, 7, 0, Blue)]
    [InlineData(MixType.Overlay_From_Right, 7, 0, Red, 1, 0, Blue)]
    [InlineData(MixType.Dissolve_Bottom_Top, 1, 3, Red, 1, 6, Blue)]
    [InlineData(MixType.Dissolve_Left_Right, 3, 0, Red, 7, 0, Blue)]
    [InlineData(MixType.Dissolve_Blocks, 7, 7, Red, 1, 1, Blue)]
    public void EachMixTypeAppliesItsRuleAtHalfMix(MixType mixType, int x1, int y1, string expected1, int x2, int y2, string expected2)
    {
        var mixer = Mixer(mixType);

        Assert.Equal(expected1, Mixed(mixer, x1, y1));
        Assert.Equal(expected2, Mixed(mixer, x2, y2));
    }

    [Fact]
    public void DissolvesBlendInsideTheirBand()
    {
        // In the middle of the dissolve band the two effects blend instead of one replacing the
        // other.
        Assert.Equal("FF7F007F", Mixed(Mixer(MixType.Dissolve_Bottom_Top), 1, 5));
        Assert.Equal("FF750089", Mixed(Mixer(MixType.Dissolve_Blocks), 5, 5));
    }

    [Fact]
    public void SparkleBrightensSomeMidRangePixels()
    {
        // Samples the even columns 0, 2 and 4 of every row, where only the red left effect is
        // present.
        IEnumerable<PreMultColor> Column(EffectsAndBufferMix mixer) => Enumerable.Range(0, 10).SelectMany(y => new[] { 0, 2, 4 }.Select(x => mixer.GetMixedColor(MixChannel.mixed, x, y)));

        // Without sparkle, every sample is the plain average, half-alpha red.
        Assert.All(Column(Mixer(MixType.Mix_Average, sparkle: "0")), c => Assert.Equal("7F7F0000", c.ToString()));
        var sparkled = Column(Mixer(MixType.Mix_Average, sparkle: "100")).ToList();
        Assert.Contains(sparkled, c => c.ToString() == "7F7F0000");
        // With sparkle at 100, some samples keep the average while others gain green.
        Assert.Contains(sparkled, c => c.G > 0);
    }

    [Fact]
    public void BrightnessModesDimTheMix()
    {
        Assert.Equal(Red, Mixed(Mixer(MixType.Mix_Maximum, brightness: 20), 0, 0));
        // Manual value 10 halves the colour: 0x80 red at 0x80 alpha.
        Assert.Equal("80800000", Mixed(Mixer(MixType.Mix_Maximum, brightness: 10), 0, 0));

        var strobe = Mixer(MixType.Mix_Maximum, mode: MixBrightnessMode.strobe, brightness: 30);
        // Strobe at 30 is dark on tick 0, lit on tick 1 and dark again on tick 2.
        Assert.Equal("00000000", Mixed(strobe, 0, 0));
        strobe.DoTick(1, null!);
        Assert.Equal(Red, Mixed(strobe, 0, 0));
        strobe.DoTick(2, null!);
        Assert.Equal("00000000", Mixed(strobe, 0, 0));

        // Value 10 blinks with a 12-tick period: dark for ticks 0-5, lit for 6-11.
        var blink = Mixer(MixType.Mix_Maximum, mode: MixBrightnessMode.blink_in_unison, brightness: 10);
        blink.DoTick(3, null!);
        Assert.Equal("00000000", Mixed(blink, 0, 0));
        blink.DoTick(8, null!);
        Assert.Equal(Red, Mixed(blink, 0, 0));
        // Above 20 the period stays at one tick and never goes dark.
        Assert.Equal(Red, Mixed(Mixer(MixType.Mix_Maximum, mode: MixBrightnessMode.blink_in_unison, brightness: 22), 0, 0));

        // After one tick at 20 the fade stands at sin(0.4) / 2 + 0.5 = 0.69.
        var fade = Mixer(MixType.Mix_Maximum, mode: MixBrightnessMode.fade_in_and_out, brightness: 20);
        Assert.Equal("B1B10000", Mixed(fade, 0, 0));

        fade.Brightness = 0.5f;
        // Brightness multiplies on top of the fade: 0xB1 × 0.5 gives 0x58.
        Assert.Equal("58580000", Mixed(fade, 0, 0));
        // The left channel is also scaled by Brightness, but not by the fade.
        Assert.Equal("80800000", fade.GetMixedColor(MixChannel.left, 0, 0).ToString());
    }

    [Fact]
    public void ResizingThePropResizesTheBuffers()
    {
        var prop = Prop();
        var mixer = Mixer(MixType.Mix_Maximum, prop: prop);
        prop.BufferWi = 12;
        // The prop's new width is picked up on the next tick.
        mixer.DoTick(1, null!);

        // Every generator ends up 12 x 10 and keeps the 100 expected ticks given by SetGridEffect.
        Assert.All(mixer.EffectGenerators, g => Assert.Equal((12, 10, 100), (g.EffectBuffer.Width, g.EffectBuffer.Height, g.EffectBuffer.ExpectedTicks)));
        Assert.Equal(Red, Mixed(mixer, 10, 0));
        // New column 10 is even and shows only red; column 11 is odd and shows magenta.
        Assert.Equal("FFFF00FF", Mixed(mixer, 11, 0));
        Assert.Equal("Arch", mixer.PropName);
    }

    [Fact]
    public void GridEffectsCopySwapAndClear()
    {
        var mixer = Mixer(MixType.Mix_Odd_Even_Rows, percent: "30", sparkle: "5");
        var grid = mixer.GetGridEffect();
        var copy = new EffectsAndBufferMix();
        copy.SetPropOrGroup(Prop(), new SubregionDef());
        copy.SetGridEffect(grid, 0, 100);
        copy.DoTick(0, null!);

        // The grid effect copied onto a second mixer reads back as equal, and row mixing at 30
        // percent puts blue at (1, 1).
        Assert.Equal(grid, copy.GetGridEffect());
        Assert.Equal(("30", "5", Blue), (grid.MixPercent, grid.Sparkle, Mixed(copy, 1, 1)));

        mixer.SwapEffects();
        mixer.DoTick(1, null!);
        // After the swap, the blue Twinkle is on the left and the red one on the right.
        Assert.Equal((Blue, Red), (mixer.GetMixedColor(MixChannel.left, 1, 0).ToString(), mixer.GetMixedColor(MixChannel.right, 0, 0).ToString()));
        mixer.CopyLeftToRight();
        mixer.DoTick(2, null!);
        // Copying left to right puts the odd-column blue effect on both sides, so column 0 on the
        // right is empty.
        Assert.Equal("00000000", mixer.GetMixedColor(MixChannel.right, 0, 0).ToString());
        copy.CopyRightToLeft();
        copy.DoTick(1, null!);
        Assert.Equal("00000000", copy.GetMixedColor(MixChannel.left, 0, 0).ToString());

        copy.SetGridEffect(new EffectMixParms(MixType.Mix_Average, "50", "0", MixBrightnessMode.manual, 20, EffectFactory.EffectNone, Right), 0, 100);
        // With None on the left, the description names only the right effect and leaves out the
        // mix type.
        Assert.Equal("Twinkle", copy.UserDescription());
        copy.SetEffectNone();
        Assert.True(copy.IsNone);
        // After SetEffectNone, the mixer describes itself as None.
        Assert.Equal("None", copy.UserDescription());
    }

    /// <summary>
    /// Builds a node with one buffer point and a screen point at ten times its buffer position; the
    /// third ScreenCoord value is passed as 100.
    /// </summary>
    private static PropNodeClass Node(int x, int y, params ChannelStruct[] channels)
    {
        var node = new PropNodeClass { Channels = channels };
        node.BufferPoints.Add(new Point(x, y));
        node.ScreenCoords.Add(new ScreenCoord(x * 10, y * 10, 100));
        return node;
    }

    /// <summary>
    /// Channels share network 2 and unit 5, and the device type defaults to RALLEREX.
    /// </summary>
    private static ChannelStruct Channel(int circuit, RALLEREXDeviceType device = RALLEREXDeviceType.RALLEREX) =>
        new() { DeviceType = device, NetworkNumber = 2, UnitNumber = 5, Circuit = circuit };

    /// <summary>
    /// Wraps the prop or group in a fresh mixer, writes its preview XML and parses the result for
    /// checking.
    /// </summary>
    private static XElement Preview(PropOrGroupBase propOrGroup)
    {
        var mixer = new EffectsAndBufferMix();
        mixer.SetPropOrGroup(propOrGroup, new SubregionDef());
        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
        {
            mixer.SuperStarPreview(writer);
        }

        return XElement.Parse(text.ToString());
    }

    [Fact]
    public void PreviewOfASingleColourPropGivesEachChannelItsColour()
    {
        var prop = Prop(3, 2);
        prop.Id = "p1";
        prop.TraditionalColorList.AddRange([new PropColor(SKColors.Red), new PropColor(SKColors.Lime)]);
        prop.NodeList.Add(Node(0, 0, Channel(1), Channel(2, RALLEREXDeviceType.None)));
        prop.NodeList[0].BufferPoints.Add(new Point(1, 1));
        prop.NodeList.Add(Node(5, 0, Channel(3)));
        prop.NodeList.Add(new PropNodeClass());
        prop.MotionRowDefaults.Add(new MotionRowDefault("row-1"));

        var preview = Preview(prop);

        Assert.Equal(("props", "3", "2"), ((string)preview.Attribute("category")!, (string)preview.Attribute("width")!, (string)preview.Attribute("height")!));
        var xmlProp = preview.Element("prop")!;
        Assert.Equal(("Arch", "p1", "Traditional", "SingleColor", "circle"), ((string)xmlProp.Attribute("name")!, (string)xmlProp.Attribute("id")!,
            (string)xmlProp.Attribute("StringType")!, (string)xmlProp.Attribute("TraditionalType")!, (string)xmlProp.Attribute("BulbShape")!));
        // The node outside the buffer and the node without points are left out.
        var node = Assert.Single(xmlProp.Element("nodes")!.Elements("node"));
        // The node's x and y read 0, 0, while buff reads 1, 1, the second buffer point added to
        // this node.
        Assert.Equal(("0", "0", "1", "1"), ((string)node.Attribute("x")!, (string)node.Attribute("y")!, (string)node.Element("buff")!.Attribute("x")!, (string)node.Element("buff")!.Attribute("y")!));
        var channels = node.Element("channels")!.Elements("c").ToList();
        // The first value is 1 for RALLEREX and 0 for None; it is followed by network, unit,
        // circuit and colour. The RALLEREX channel keeps network 2 and takes red, the first
        // traditional colour. The None-device channel is written with network 1 and takes lime,
        // the second colour.
        Assert.Equal(["1|2|5|1|FFFF0000", "0|1|5|2|FF00FF00"], channels.Select(c => string.Join('|', c.Attributes().Select(a => a.Value))));
        // The screen point is written as given: 0, 0 and 100.
        Assert.Equal("0|0|100", string.Join('|', node.Element("nodeLocation")!.Element("screenPoint")!.Attributes().Select(a => a.Value)));
        Assert.Equal("row-1", (string)xmlProp.Element("MotionRowDefault")!.Attribute("id")!);
    }

    [Fact]
    public void PreviewOfMultiColourAndRgbPropsWritesTheirColourHeaders()
    {
        var multi = Prop(2, 2);
        multi.TraditionalType = PropTraditionalType.MultiColor;
        multi.TraditionalColorList.AddRange([new PropColor(SKColors.Red), new PropColor(SKColors.Blue)]);
        multi.NodeList.Add(Node(1, 1, Channel(1)));
        var rgb = Prop(2, 2);
        rgb.StringType = PropStringType.FullColorString;
        rgb.RgbOrder = "GRBW";
        rgb.NodeList.Add(Node(1, 1, Channel(1), Channel(2), Channel(3)));

        var multiProp = Preview(multi).Element("prop")!;
        var rgbProp = Preview(rgb).Element("prop")!;

        // A multi-colour prop lists its colours once in a Colors header, and its channel carries
        // no colour of its own.
        Assert.Equal([Red, Blue], multiProp.Element("Colors")!.Elements("Color").Select(c => (string)c.Attribute("c")!));
        Assert.Null(multiProp.Descendants("c").Single().Attribute("color"));
        // Only the first three letters of GRBW are written as the colour order, and the RGB prop
        // has no TraditionalType.
        Assert.Equal("GRB", (string)rgbProp.Attribute("ColorOrder")!);
        Assert.Null(rgbProp.Attribute("TraditionalType"));
        Assert.Equal(3, rgbProp.Descendants("c").Count());
    }

    [Fact]
    public void PreviewOfAGroupWritesEachPropOnceWithNetworksCarriedOn()
    {
        var arch = Prop(2, 1, "Arch");
        var tree = Prop(2, 1, "Tree");
        arch.StringType = tree.StringType = PropStringType.FullColorString;
        var group = new PropGroup { Name = "Yard", BufferWi = 4, BufferHt = 1 };
        // Each prop gets two nodes, at group columns 0 to 3, and each node has one None-device
        // channel.
        foreach (var (prop, x) in new[] { (arch, 0), (arch, 1), (tree, 2), (tree, 3) })
        {
            var node = Node(0, 0, Channel(x + 1, RALLEREXDeviceType.None));
            prop.NodeList.Add(node);
            group.NodeList.Add(new PropGroupNode(prop, node, [new Point(x, 0)]));
        }

        var preview = Preview(group);

        // count is the number of distinct props, and width is the group's own width.
        Assert.Equal(("2", "4"), ((string)preview.Attribute("count")!, (string)preview.Attribute("width")!));
        var props = preview.Elements("prop").ToList();
        Assert.Equal(["Arch", "Tree"], props.Select(p => (string)p.Attribute("name")!));
        // Arch's nodes are written at their group positions 0 and 1, not at their own (0, 0).
        Assert.Equal(["0", "1"], props[0].Descendants("node").Select(n => (string)n.Attribute("x")!));
        Assert.Equal(["1", "1"], props[0].Descendants("c").Select(c => (string)c.Attribute("net")!));
        // Non-RALLEREX networks are numbered per prop: 1 for every Arch channel and 2 for every
        // Tree channel.
        Assert.Equal(["2", "2"], props[1].Descendants("c").Select(c => (string)c.Attribute("net")!));
    }
}
