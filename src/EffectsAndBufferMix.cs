/*
 * Combines the output of two effect generators into one color per pixel. Each tick renders both
 * generators. A pixel query then returns the left buffer, the right buffer, or a blend chosen by
 * MixType and MixPercent, followed by sparkle, a brightness mode and the overall Brightness scale.
 * Buffer sizes come from the prop or group and subregion given to SetPropOrGroup, and change
 * events from either rebuild both buffers. Mix settings round-trip through EffectMixParms, and
 * SuperStarPreview writes the node layout of the prop or group as XML.
 */
using System.Drawing;
using System.Globalization;
using System.Xml;
using ZenriVel.DotNetShared;
using ZenriVel.Preview;
using ZenriVel.Sequence.MotionEffects;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Sequence;

/// <summary>
/// Owns exactly two generators: index 0 is the left channel and index 1 the right. Many members
/// index them directly, so the array length must stay two.
/// </summary>
[System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public sealed class EffectsAndBufferMix : IDisposable
{
    private readonly ILogger? _logger;
    /// <summary>
    /// Holds per-pixel sparkle counters. It is resized together with the generator buffers in
    /// UpdateSizedSubregion, so its indexes match buffer coordinates.
    /// </summary>
    private readonly RandomNumberProvider _randomNumberProvider = new();
    /// <summary>
    /// Overall scale kept in the range 0 to 1 by the Brightness setter.
    /// </summary>
    private float _brightness;
    /// <summary>
    /// Grows by BrightnessModeValue on every DoTick call. It sets the fade phase and, in strobe
    /// mode, is wrapped modulo 60 so the dark and lit pattern repeats.
    /// </summary>
    private long _count;
    /// <summary>
    /// Sine-derived value between 0 and 1, recomputed in DoTick and applied only in fade_in_and_out
    /// mode.
    /// </summary>
    private float _fadeBrightness;
    private readonly EffectsAndBuffer[] _myEffectsAndBuffer;
    private MixBrightnessMode _myMixBrightnessMode;
    /// <summary>
    /// Its meaning depends on the mode: a scale in twentieths for manual, a speed for
    /// blink_in_unison, and the step added to _count for strobe and fade.
    /// </summary>
    private int _myMixBrightnessModeValue;
    private int _myCurrentTick;
    /// <summary>
    /// Percent from 0 to 100. It is read through GetValue with the left generator's buffer.
    /// </summary>
    private readonly ParmStartStop _myMixPercent =
        new("mixpercent".Local(), 0, 100, string.Empty, string.Empty);
    private MixType _myMixType;
    private PropOrGroupBase? _propOrGroup;
    /// <summary>
    /// Readonly and updated in place by UpdateFrom, so event subscriptions stay attached to the
    /// same object.
    /// </summary>
    private readonly SubregionDef _subregion;
    /// <summary>
    /// Percent from 0 to 100. Zero turns sparkle off, and 100 keeps the sparkle divisor at its
    /// smallest value, 10.
    /// </summary>
    private readonly ParmStartStop _mySparkle =
        new("stsparkle".Local(), 0, 100, string.Empty, string.Empty);
    /// <summary>
    /// Stays null until a prop or group is set. While it is null, GetMixedColor returns transparent
    /// and SuperStarPreview writes nothing.
    /// </summary>
    private SizedSubregion? _sizedSubregion;

    /// <summary>
    /// Starts with two generators, full brightness, no prop and a full-buffer subregion. No events
    /// are subscribed until SetPropOrGroup runs.
    /// </summary>
    public EffectsAndBufferMix()
    {
        _logger = LogUtils.Instance.LogFactory?.CreateLogger<EffectsAndBufferMix>();
        _subregion = new SubregionDef();
        _myEffectsAndBuffer = new[] { new EffectsAndBuffer(), new EffectsAndBuffer() };
        _brightness = 1f;
        _fadeBrightness = 1f;
        _count = 0;
        PropOrGroup = null;
        SizedSubregion = null;
        Subregion.SetEntireBuffer();
    }

    public EffectsAndBuffer[] EffectGenerators => _myEffectsAndBuffer;

    public float Brightness
    {
        get => _brightness;
        set => _brightness = Math.Max(0f, Math.Min(1f, value));
    }

    public MixBrightnessMode BrightnessMode
    {
        get => _myMixBrightnessMode;
        set => _myMixBrightnessMode = value;
    }

    public int BrightnessModeValue
    {
        get => _myMixBrightnessModeValue;
        set => _myMixBrightnessModeValue = value;
    }

    public int CurrentTick
    {
        get => _myCurrentTick;
        set => _myCurrentTick = value;
    }

    /// <summary>
    /// Read from the left buffer only. SetExpectedTicks keeps both buffers equal.
    /// </summary>
    public int ExpectedTicks =>
        EffectGenerators.Length == 0 ? 0 : EffectGenerators[0].EffectBuffer.ExpectedTicks;

    public ParmStartStop MixPercent => _myMixPercent;

    public MixType MixType
    {
        get => _myMixType;
        set => _myMixType = value;
    }

    public string PropName => PropOrGroup?.Name ?? "None".Local();

    public PropOrGroupBase? PropOrGroup
    {
        get => _propOrGroup;
        private set => _propOrGroup = value;
    }

    public SubregionDef Subregion => _subregion;

    public SizedSubregion? SizedSubregion
    {
        get => _sizedSubregion;
        private set => _sizedSubregion = value;
    }

    /// <summary>
    /// Uses the later of the two generators' suggested frames.
    /// </summary>
    public int RecommendedThumbnailFrame =>
        Math.Max(
            EffectGenerators[0].CurrentEffectObj.RecommendedThumbnailFrame,
            EffectGenerators[1].CurrentEffectObj.RecommendedThumbnailFrame);

    public ParmStartStop Sparkle => _mySparkle;

    /// <summary>
    /// True only when every generator is none.
    /// </summary>
    public bool IsNone => EffectGenerators.Aggregate(true, (current, generator) => current && generator.IsNone);

    /// <summary>
    /// Unsubscribes from the prop and the subregion before disposing the generators, so a later
    /// OnUpdate or Update event no longer rebuilds their buffers.
    /// </summary>
    public void Dispose()
    {
        if (PropOrGroup != null)
        {
            PropOrGroup.OnUpdate -= SizedSubregionUpdate;
        }

        PropOrGroup = null;
        Subregion.Update -= SizedSubregionUpdate;

        foreach (var generator in EffectGenerators)
        {
            generator.Dispose();
        }
    }

    /// <summary>
    /// Moves forward relative to the last rendered tick. For example, CurrentTick 10 with a delta
    /// of 3 renders tick 13.
    /// </summary>
    public void DoTickDelta(int deltaTicks, IAudioEffectData audioEffectData)
    {
        var tick = CurrentTick + deltaTicks;
        DoTick(tick, audioEffectData);
    }

    /// <summary>
    /// Updates the brightness-mode state, then renders both generators at the given tick. _count
    /// grows once per call whatever the tick value is, so the fade and strobe timing follows the
    /// number of calls, not the tick number.
    /// </summary>
    public void DoTick(int actualtick, IAudioEffectData audioEffectData)
    {
        lock (this)
        {
            switch (BrightnessMode)
            {
                case MixBrightnessMode.strobe:
                    // Strobe example with value 20: _count goes 20, 40, 60, so only the third call
                    // is lit. The next call wraps 60 to 0 and adds 20, giving dark, dark, lit
                    // repeating.
                    if (_count >= 60L)
                    {
                        _count %= 60L;
                    }

                    break;
            }

            _count += BrightnessModeValue;
            // For example, value 5 after ten calls gives _count 50 and sin(1)/2 + 0.5, about 0.92.
            _fadeBrightness = (float)(Math.Sin(_count / 50.0) / 2.0 + 0.5);

            // Stored before rendering so blink_in_unison in CalculateMixedColor sees this tick.
            CurrentTick = actualtick;

            foreach (var generator in EffectGenerators)
            {
                generator.Render(CurrentTick, audioEffectData);
            }
        }
    }

    public void ReleaseResources()
    {
        foreach (var generator in EffectGenerators)
        {
            generator.ReleaseResources();
        }
    }

    /// <summary>
    /// Detaches both handlers first, so any Update raised while the new subregion is copied does
    /// not reach SizedSubregionUpdate. The rebuild is then done once, explicitly. Handlers are
    /// attached again only when the new prop is non-null.
    /// </summary>
    public void SetPropOrGroup(PropOrGroupBase newPropOrGroup, SubregionDef newSubregion)
    {
        lock (this)
        {
            if (PropOrGroup != null)
            {
                PropOrGroup.OnUpdate -= SizedSubregionUpdate;
            }

            Subregion.Update -= SizedSubregionUpdate;
            Subregion.UpdateFrom(newSubregion);

            PropOrGroup = newPropOrGroup;
            UpdateSizedSubregion();

            if (PropOrGroup != null)
            {
                PropOrGroup.OnUpdate += SizedSubregionUpdate;
                Subregion.Update += SizedSubregionUpdate;
            }
        }
    }

    /// <summary>
    /// Switches only generators that are not already none to the none effect, with ticks 0 and 0.
    /// </summary>
    public void SetEffectNone()
    {
        foreach (var generator in EffectGenerators)
        {
            if (!generator.IsNone)
            {
                generator.StartEffect(EffectCollection.Instance.NoneInfo, 0, 0, true);
            }
        }
    }

    /// <summary>
    /// Takes coordinates in the prop's buffer and returns transparent outside the enabled
    /// subregion. Otherwise it shifts them by the subregion offset into generator-buffer
    /// coordinates; for example, OffsetX 4 turns x 10 into 6. The left and right channels return
    /// the raw buffer color and skip sparkle and brightness modes. Brightness below 1 scales every
    /// channel.
    /// </summary>
    public PreMultColor GetMixedColor(MixChannel mixIdx, int x, int y)
    {
        if ((SizedSubregion == null) || !SizedSubregion.IsEnabled(x, y))
        {
            return PreMultColor.Transparent;
        }

        x -= SizedSubregion.OffsetX;
        y -= SizedSubregion.OffsetY;
        PreMultColor result;
        switch (mixIdx)
        {
            case MixChannel.left:
                result = EffectGenerators[0].EffectBuffer.GetColor(x, y);
                break;
            case MixChannel.right:
                result = EffectGenerators[1].EffectBuffer.GetColor(x, y);
                break;
            default:
                result = CalculateMixedColor(x, y, MixType, MixPercent.GetValue(EffectGenerators[0].EffectBuffer));
                break;
        }

        if (Brightness < 1f)
        {
            result = new PreMultColor(result, Brightness);
        }

        return result;
    }

    /// <summary>
    /// Snapshot of the mix settings. MixPercent and Sparkle are stored as strings, which
    /// SetGridEffect reads back with FromString.
    /// </summary>
    public EffectMixParms GetGridEffect()
    {
        return new EffectMixParms(
            MixType,
            MixPercent.ToString(),
            Sparkle.ToString(),
            BrightnessMode,
            BrightnessModeValue,
            EffectGenerators[0].GetEffectParms(),
            EffectGenerators[1].GetEffectParms());
    }

    /// <summary>
    /// A null mix sets both generators to none and leaves the current mix settings unchanged. The
    /// incoming Brightness field is stored in BrightnessModeValue, not in the Brightness scale.
    /// </summary>
    public void SetGridEffect(EffectMixParms effectMix, int startTick, int endTick)
    {
        lock (this)
        {
            if (effectMix == null)
            {
                EffectGenerators[0].SetEffectParms(EffectFactory.EffectNone, startTick, endTick);
                EffectGenerators[1].SetEffectParms(EffectFactory.EffectNone, startTick, endTick);
                return;
            }

            MixType = effectMix.MixType;
            MixPercent.FromString(effectMix.MixPercent);
            Sparkle.FromString(effectMix.Sparkle);
            BrightnessMode = effectMix.BrightnessMode;
            BrightnessModeValue = effectMix.Brightness;

            EffectGenerators[0].SetEffectParms(effectMix.Effect0, startTick, endTick);
            EffectGenerators[1].SetEffectParms(effectMix.Effect1, startTick, endTick);
        }
    }

    public void SetExpectedTicks(int newDuration)
    {
        EffectGenerators[0].EffectBuffer.ExpectedTicks = newDuration;
        EffectGenerators[1].EffectBuffer.ExpectedTicks = newDuration;
    }

    /// <summary>
    /// A tick of -1 marks that nothing is rendered yet. Under blink_in_unison it renders dark until
    /// the next DoTick.
    /// </summary>
    public void Restart()
    {
        CurrentTick = -1;
        foreach (var generator in EffectGenerators)
        {
            generator.Restart();
        }
    }

    /// <summary>
    /// Writes one preview element. A single prop gets one prop element. A group's nodes are grouped
    /// by owning prop, and each distinct prop gets its own element, with network numbers carried
    /// across props. The preview element holds the sized-subregion size, while each prop header
    /// holds the left buffer size.
    /// </summary>
    public void SuperStarPreview(XmlWriter xmlWriter)
    {
        if (SizedSubregion == null)
        {
            return;
        }

        xmlWriter.WriteStartElement("preview");
        // Network numbering starts at 1. For a single prop the returned counter is not used.
        var networkNumber = 1;
        if (PropOrGroup is PropClass propClass)
        {
            // Attributes must come before any child element on the preview element, so they are
            // written before the prop element starts.
            xmlWriter.WriteAttributeString("category", "props");
            xmlWriter.WriteAttributeString("width", SizedSubregion.Width.ToString());
            xmlWriter.WriteAttributeString("height", SizedSubregion.Height.ToString());
            xmlWriter.WriteStartElement("prop");
            WriteXmlHeader(xmlWriter, propClass);
            propClass.SetNetworksForDeviceTypeNone(networkNumber);

            xmlWriter.WriteStartElement("nodes");
            foreach (var node in propClass.NodeList)
            {
                WriteProp(xmlWriter, propClass, node, node.BufferPoints);
            }

            xmlWriter.WriteEndElement();
            // Motion-row defaults are written only for a single prop whose subregion covers the
            // full buffer.
            if (Subregion.Type == SubregionType.Full)
            {
                propClass.WriteMotionRowDefaults(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        if (PropOrGroup is PropGroup propGroup)
        {
            // GroupBy keeps the order in which each prop first appears in the group's node list,
            // so props are written in that order.
            var propsInGroup = (from n in propGroup.NodeList
                    group n by n.Prop)
                .ToArray();
            xmlWriter.WriteAttributeString("count", propsInGroup.Length.ToString());
            xmlWriter.WriteAttributeString("width", SizedSubregion.Width.ToString());
            xmlWriter.WriteAttributeString("height", SizedSubregion.Height.ToString());

            foreach (var propPlus in propsInGroup)
            {
                propClass = propPlus.Key!;
                // The network counter is carried from prop to prop, so each prop in a group gets
                // the value returned by the one before it.
                networkNumber = propClass.SetNetworksForDeviceTypeNone(networkNumber);

                xmlWriter.WriteStartElement("prop");
                WriteXmlHeader(xmlWriter, propClass);
                xmlWriter.WriteStartElement("nodes");
                foreach (var node in propPlus)
                {
                    WriteProp(xmlWriter, propClass, node.PropNode, node.BufferPoints);
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Returns the right description when the left is none, even if the right is also none. When
    /// both are set, the text joins the two descriptions and the mix type with plus signs.
    /// </summary>
    public string UserDescription()
    {
        if (EffectGenerators[0].IsNone)
        {
            return EffectGenerators[1].CurrentEffectInfo.Description;
        }

        return EffectGenerators[1].IsNone
            ? EffectGenerators[0].CurrentEffectInfo.Description
            : $"{EffectGenerators[0].CurrentEffectInfo.Description} + {EffectGenerators[1].CurrentEffectInfo.Description}+{MixType.ToString()}";
    }

    /// <summary>
    /// Captures the expected ticks and the left parameters before anything is overwritten;
    /// otherwise the left effect would be lost. Both generators restart over 0 to expectedTicks.
    /// </summary>
    public void SwapEffects()
    {
        var expectedTicks = ExpectedTicks;
        var effectParms = EffectGenerators[0].GetEffectParms();
        EffectGenerators[0].SetEffectParms(EffectGenerators[1].GetEffectParms(), 0, expectedTicks);
        EffectGenerators[1].SetEffectParms(effectParms, 0, expectedTicks);
    }

    public void CopyLeftToRight()
    {
        EffectGenerators[1].SetEffectParms(EffectGenerators[0].GetEffectParms(), 0, ExpectedTicks);
    }

    public void CopyRightToLeft()
    {
        EffectGenerators[0].SetEffectParms(EffectGenerators[1].GetEffectParms(), 0, ExpectedTicks);
    }

    /// <summary>
    /// The first point is the node's own position and decides whether the node is written at all.
    /// It is skipped when there are no points or when that point lies outside the enabled
    /// subregion. Further points become buff elements, shifted by the same offset without that
    /// check.
    /// </summary>
    private void WriteProp(XmlWriter xmlWriter, PropClass prop, PropNodeClass node, IList<Point> points)
    {
        if (points.Count == 0)
        {
            return;
        }

        var x = points[0].X;
        var y = points[0].Y;
        if (SizedSubregion == null || !SizedSubregion.IsEnabled(x, y))
        {
            return;
        }

        x -= SizedSubregion.OffsetX;
        y -= SizedSubregion.OffsetY;

        xmlWriter.WriteStartElement("node");
        xmlWriter.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));

        for (var index = 1; index < points.Count; index++)
        {
            x = points[index].X - SizedSubregion.OffsetX;
            y = points[index].Y - SizedSubregion.OffsetY;

            xmlWriter.WriteStartElement("buff");
            xmlWriter.WriteAttributeString("x", x.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("y", y.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        xmlWriter.WriteStartElement("channels");
        for (var index = 0; index < node.Channels.Length; ++index)
        {
            var channelStruct = node.Channels[index];
            xmlWriter.WriteStartElement("c");
            xmlWriter.WriteAttributeString("dtype",
                ((int)channelStruct.DeviceType).ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteAttributeString("net",
                channelStruct.NetworkNumber.ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteAttributeString("unit",
                channelStruct.UnitNumber.ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteAttributeString("circ",
                channelStruct.Circuit.ToString(CultureInfo.InvariantCulture));
            // For single-color traditional props, TraditionalColorList is indexed by channel
            // index, so it needs at least as many entries as the node has channels.
            if ((prop.StringType == PropStringType.Traditional) &&
                (prop.TraditionalType == PropTraditionalType.SingleColor))
            {
                xmlWriter.WriteAttributeString("color", prop.TraditionalColorList[index].XmlString);
            }

            xmlWriter.WriteEndElement();
        }

        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement("nodeLocation");
        foreach (var screenPoint in node.ScreenCoords)
        {
            xmlWriter.WriteStartElement("screenPoint");
            xmlWriter.WriteAttributeString("x", screenPoint.ScreenX.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("y", screenPoint.ScreenY.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("preview", screenPoint.PreviewBrightness.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Writes attributes onto the prop element that is open, so it must run before any child
    /// element is started. SuperStarPreview calls it right after opening the prop element and
    /// before nodes.
    /// </summary>
    private void WriteXmlHeader(XmlWriter xmlWriter, PropClass prop)
    {
        xmlWriter.WriteAttributeString("name", prop.Name);
        xmlWriter.WriteAttributeString("id", prop.Id);
        var buffer = EffectGenerators[0].EffectBuffer;
        xmlWriter.WriteAttributeString("width", buffer.Width.ToString());
        xmlWriter.WriteAttributeString("height", buffer.Height.ToString());
        xmlWriter.WriteAttributeString("shape", prop.ShapeName);
        xmlWriter.WriteAttributeString("StringType", prop.StringType.ToString());
        xmlWriter.WriteAttributeString("BulbShape", prop.BulbShape.ToString());
        xmlWriter.WriteAttributeString("BulbSize", prop.PreviewBulbSize.ToString());

        // Traditional props record their type, and multicolor ones add a Colors child. Other props
        // record the first three characters of RgbOrder, which therefore needs at least three
        // characters.
        if (prop.StringType == PropStringType.Traditional)
        {
            xmlWriter.WriteAttributeString("TraditionalType", prop.TraditionalType.ToString());
            if (prop.TraditionalType == PropTraditionalType.MultiColor)
            {
                xmlWriter.WriteStartElement("Colors");
                foreach (var color in prop.TraditionalColorList)
                {
                    xmlWriter.WriteStartElement("Color");
                    xmlWriter.WriteAttributeString("c", color.XmlString);
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }
        else
        {
            xmlWriter.WriteAttributeString("ColorOrder", prop.RgbOrder.Substring(0, 3));
        }
    }

    /// <summary>
    /// index is the weight of color2 from 0 to 100. For example, Mix_Average with left R 200, right
    /// R 100 and index 25 gives (200*75 + 100*25)/100 = 175. Overlay passes one color through
    /// unchanged when the other is black. Rt_Hides_Lt shows the left only where the right is black,
    /// and Rt_Reveals_Lt shows it only where the right is not. Unlisted types return color1.
    /// </summary>
    private static PreMultColor MixColor(PreMultColor color1, PreMultColor color2, MixType mixType, int index)
    {
        return mixType switch
        {
            MixType.Mix_Average => new PreMultColor((color1.A * (100 - index) + color2.A * index) / 100,
                (color1.R * (100 - index) + color2.R * index) / 100, (color1.G * (100 - index) + color2.G * index) / 100,
                (color1.B * (100 - index) + color2.B * index) / 100),
            MixType.Mix_Overlay => color1.IsBlack ? color2 :
                color2.IsBlack ? color1 :
                new PreMultColor((color1.A * (100 - index) + color2.A * index) / 100,
                    (color1.R * (100 - index) + color2.R * index) / 100,
                    (color1.G * (100 - index) + color2.G * index) / 100,
                    (color1.B * (100 - index) + color2.B * index) / 100),
            MixType.Mix_Alpha_Blend => AlphaBlend(color1, color2, index),
            MixType.Mix_Rt_Hides_Lt => color2.IsBlack ? color1 : PreMultColor.Transparent,
            MixType.Mix_Rt_Reveals_Lt => color2.IsBlack ? PreMultColor.Transparent : color1,
            MixType.Mix_Maximum => color1.MixMax(color2),
            _ => color1
        };

        // First scales the left color by (100 - index) percent, then adds the right color weighted
        // by the alpha the scaled left leaves uncovered. For example, at index 50 a left A of 200
        // becomes 100, leaving 155, and a right A of 255 adds 255*155/255, so a0 is 255. At index
        // 0 an opaque left hides the right entirely.
        static PreMultColor AlphaBlend(PreMultColor color1, PreMultColor color2, int index)
        {
            //handle the alpha 'left' color by converting it to RGB
            var c1Trans = 100 - index;
            var r1 = color1.R * c1Trans / 100;
            var g1 = color1.G * c1Trans / 100;
            var b1 = color1.B * c1Trans / 100;
            var a1 = color1.A * c1Trans / 100;

            var a2 = 255 - a1;
            var a0 = a1 + color2.A * a2 / 255;
            var r0 = r1 + color2.R * a2 / 255;
            var g0 = g1 + color2.G * a2 / 255;
            var b0 = b1 + color2.B * a2 / 255;

            return new PreMultColor(a0, r0, g0, b0);
        }
    }

    /// <summary>
    /// x and y are generator-buffer coordinates. The split, edge, overlay and dissolve types treat
    /// index as a percent of the left buffer's width or height.
    /// </summary>
    private PreMultColor CalculateMixedColor(int x, int y, MixType mixType, int index)
    {
        //Hard Coded to use 0 Generator (until we support per generator sparkle)
        var color1 = EffectGenerators[0].EffectBuffer.GetColor(x, y);
        var color2 = EffectGenerators[1].EffectBuffer.GetColor(x, y);
        PreMultColor mixedColor;
        var width = EffectGenerators[0].EffectBuffer.Width;
        var height = EffectGenerators[0].EffectBuffer.Height;
        switch (mixType)
        {
            case MixType.Mix_Bottom_Top:
            {
                // Index 0 puts the split at height, so every row is left. Index 100 puts it at 0,
                // so every row is right. Height 20 with index 25 gives a split at 15: rows 0 to 14
                // show left.
                var splitY = height - height * index / 100;
                mixedColor = y < splitY ? color1 : color2;
                break;
            }

            case MixType.Mix_Left_Right:
            {
                var splitX = width - width * index / 100;
                mixedColor = x < splitX ? color1 : color2;
                break;
            }

            case MixType.Mix_Vcenter_Edges:
            {
                // The edge band is index percent of the width, halved and rounded. Width 30 with
                // index 50 gives 8, so columns 0 to 7 and 22 to 29 show the right color.
                var pixelsToShowOnTheEdge = (width * index + 100) / 200;
                mixedColor = x < pixelsToShowOnTheEdge || x >= width - pixelsToShowOnTheEdge ? color2 : color1;
                break;
            }

            case MixType.Mix_Hcenter_Edges:
            {
                var pixelsToShowOnTheEdge = (height * index + 100) / 200;
                mixedColor = y < pixelsToShowOnTheEdge || y >= height - pixelsToShowOnTheEdge ? color2 : color1;
                break;
            }

            case MixType.Mix_Center_Edges:
            {
                // Takes the smaller band of the two axes, so the border is equally thick on all
                // four sides.
                var pixelsToShowOnTheEdge = Math.Min((width * index + 100) / 200, (height * index + 100) / 200);
                mixedColor = x < pixelsToShowOnTheEdge || x >= width - pixelsToShowOnTheEdge ||
                             y < pixelsToShowOnTheEdge || y >= height - pixelsToShowOnTheEdge
                    ? color2
                    : color1;
                break;
            }

            case MixType.Mix_Odd_Even_Columns:
                mixedColor = (x & 1) == 0 ? color1 : color2;
                break;
            case MixType.Mix_Odd_Even_Rows:
                mixedColor = (y & 1) == 0 ? color1 : color2;
                break;
            case MixType.Overlay_From_Top:
            {
                // Height 20 with index 25 starts at 15, so rows 15 to 19 get the left blended over
                // the right at full strength and the other rows show the right.
                var overlayStart = height - height * index / 100;
                mixedColor = y >= overlayStart ? MixColor(color1, color2, MixType.Mix_Alpha_Blend, 0) : color2;
                break;
            }

            case MixType.Overlay_From_Bottom:
            {
                // Height 20 with index 25 ends at 5, so rows 0 to 4 get the left blended over the
                // right and the others show the right.
                var overlayEnd = height * index / 100;
                mixedColor = y < overlayEnd ? MixColor(color1, color2, MixType.Mix_Alpha_Blend, 0) : color2;
                break;
            }

            case MixType.Overlay_From_Left:
            {
                var overlayEnd = width * index / 100;
                mixedColor = x < overlayEnd ? MixColor(color1, color2, MixType.Mix_Alpha_Blend, 0) : color2;
                break;
            }

            case MixType.Overlay_From_Right:
            {
                var overlayStart = width - width * index / 100;
                mixedColor = x >= overlayStart ? MixColor(color1, color2, MixType.Mix_Alpha_Blend, 0) : color2;
                break;
            }

            case MixType.Dissolve_Bottom_Top:
            {
                // The blend band is a quarter of the height and moves from just past the last row
                // (index 0, all left) to fully above row 0 (index 100, all right). Height 20 with
                // index 50 gives fadeEnd 13 and fadeStart 8, so row 10 blends at weight 40. Below
                // height 4, fadeSize is 0, every row falls outside the band, and the division is
                // never reached.
                var fadeSize = height / 4;
                var fadeEnd = height + fadeSize - (height + fadeSize) * index / 100;
                var fadeStart = fadeEnd - fadeSize;
                mixedColor = y < fadeStart ? color1 :
                    y >= fadeEnd ? color2 : MixColor(color1, color2, MixType.Mix_Average,
                        (y - fadeStart) * 100 / fadeSize);

                break;
            }

            case MixType.Dissolve_Left_Right:
            {
                var fadeSize = width / 4;
                var fadeEnd = width + fadeSize - (width + fadeSize) * index / 100;
                var fadeStart = fadeEnd - fadeSize;
                mixedColor = x < fadeStart ? color1 :
                    x >= fadeEnd ? color2 : MixColor(color1, color2, MixType.Mix_Average,
                        (x - fadeStart) * 100 / fadeSize);

                break;
            }

            case MixType.Dissolve_Blocks:
            {
                // Splits the buffer into a 3 by 3 grid. Edge blocks are (size + 1)/3 and the
                // middle takes the rest. Blocks are numbered row by row from 0 to 8. Index 25
                // makes block 2 active at blend 3*100/11 = 27, blocks 0 and 1 show the right, and
                // blocks 3 to 8 show the left. Index 99 or 100 gives block 9, so every block shows
                // the right.
                var blockWidth = (width + 1) / 3;
                var blockHeight = (height + 1) / 3;
                var blockColumn = x < blockWidth ? 0 : x >= width - blockWidth ? 2 : 1;
                var blockIndex = (y < blockHeight ? 0 : y >= height - blockHeight ? 2 : 1) * 3 + blockColumn;
                var activeBlock = index / 11;
                if (blockIndex == activeBlock)
                {
                    var blendPercent = index % 11 * 100 / 11;
                    mixedColor = MixColor(color1, color2, MixType.Mix_Average, blendPercent);
                }
                else
                {
                    mixedColor = blockIndex < activeBlock ? color2 : color1;
                }

                break;
            }

            default:
                mixedColor = MixColor(color1, color2, mixType, index);
                break;
        }

        // Sparkle touches only colors whose channel sum is between 51 and 599, leaving near-black
        // and near-white pixels alone. Each pixel's counter advances on every call. With sparkle
        // 100 the divisor is 10, so remainders 2 to 6 brighten 5 of every 10 calls. Remainder 4
        // gives white, 3 and 5 brighten by 67, and 2 and 6 by 33.
        var colorSum = mixedColor.R + mixedColor.G + mixedColor.B;
        var sparkleVal = Sparkle.GetValue(EffectGenerators[0].EffectBuffer);
        if (sparkleVal > 0 && colorSum is > 50 and < 600)
        {
            switch (_randomNumberProvider.NextNum(x, y) % (310 - sparkleVal * 3))
            {
                case 2:
                case 6:
                    mixedColor = mixedColor.Brighten(33);
                    break;
                case 3:
                case 5:
                    mixedColor = mixedColor.Brighten(67);
                    break;
                case 4:
                    mixedColor = PreMultColor.White;
                    break;
            }
        }

        switch (BrightnessMode)
        {
            case MixBrightnessMode.manual:
                // The value is read in twentieths, so 20 is full strength and 10 is half.
                mixedColor = new PreMultColor(mixedColor, BrightnessModeValue / 20.0);
                break;
            case MixBrightnessMode.strobe:
            {
                // Dark while _count is below 60, which follows the cycle kept in DoTick.
                if (_count < 60L)
                {
                    mixedColor = PreMultColor.Transparent;
                }

                break;
            }
            case MixBrightnessMode.blink_in_unison:
            {
                // For example, value 10 gives a period of 12 ticks: dark for 6 ticks, then lit for
                // 6. Value 20 gives period 2, blinking every tick. Values above 20 give period 1,
                // which never goes dark.
                var blinkPeriod = Math.Max(1, 20 - BrightnessModeValue + 2);
                var halfPeriod = blinkPeriod / 2;
                // C# remainder keeps the sign, so the tick -1 after Restart gives -1, which is
                // below halfPeriod and renders dark.
                if (CurrentTick % blinkPeriod < halfPeriod)
                {
                    mixedColor = PreMultColor.Transparent;
                }

                break;
            }
            case MixBrightnessMode.fade_in_and_out:
            {
                mixedColor = new PreMultColor(mixedColor, _fadeBrightness);
                break;
            }
        }

        return mixedColor;
    }

    /// <summary>
    /// Takes the same lock as SetPropOrGroup and DoTick, so a rebuild cannot overlap them.
    /// </summary>
    private void SizedSubregionUpdate(object sender, EventArgs e)
    {
        lock (this)
        {
            UpdateSizedSubregion();
        }
    }

    /// <summary>
    /// Rebuilds both generator buffers at the prop's buffer size clipped by the subregion, with
    /// negative sizes clamped to 0; without a prop they are 0 by 0. Expected ticks and the palette
    /// are carried over, the palette through its string form, then each generator restarts. The
    /// sparkle table is resized last to the same size.
    /// </summary>
    private void UpdateSizedSubregion()
    {
        var width = 0;
        var height = 0;
        SizedSubregion = null;
        if (PropOrGroup != null)
        {
            SizedSubregion =
                new SizedSubregion(PropOrGroup.BufferWi, PropOrGroup.BufferHt, Subregion);
            width = Math.Max(0, SizedSubregion.Width);
            height = Math.Max(0, SizedSubregion.Height);
        }

        _logger?.LogInformation("UpdateSizedSubregion " + PropName + " W: " + width + " H: " + height);

        foreach (var generator in EffectGenerators)
        {
            var expectedTicks = generator.EffectBuffer.ExpectedTicks;
            var paletteString = generator.EffectBuffer.Palette2String();
            generator.SetBuffer(new EffectBufferClass(width, height)
            {
                ExpectedTicks = expectedTicks
            });
            generator.EffectBuffer.String2Palette(paletteString);
            generator.Restart();
        }

        _randomNumberProvider.UpdateRandomValues(width, height);
    }

    /// <summary>
    /// A per-pixel counter seeded at random. NextNum returns the current value and then increments
    /// it, so each pixel steps through the sparkle remainders in turn from its own starting point.
    /// </summary>
    private class RandomNumberProvider
    {
        private int[,] _randomSparkles = new int[0, 0];

        public int NextNum(int x, int y)
        {
            return _randomSparkles[x, y]++;
        }

        /// <summary>
        /// Replaces the whole table, discarding old counters, and seeds each cell from
        /// threadRandom.Next(10000).
        /// </summary>
        public void UpdateRandomValues(int width, int height)
        {
            var threadRandom = RandomProvider.GetThreadRandom();
            _randomSparkles = new int[width, height];
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    _randomSparkles[x, y] = threadRandom.Next(10000);
                }
            }
        }
    }
}
