/*
 * Tests a palette that is loaded from text in which entries are separated by semicolons and each
 * entry holds one or two hex colours and a 1/0 active flag. Each test loads a PaletteClass through
 * String2Palette or SystemDefault, then checks its text form, its counts, and the colours GetColor
 * returns for an active index and a time position from 0 to 1. The XML test writes one palette
 * into an element and reads that element into a second instance that has a fixed Id.
 */
using System.Xml;
using ZenriVel.DotNetShared;

namespace ZenriVel.Sequence.Tests;

public class PaletteTests
{
    /// <summary>
    /// Red is active, a lime-to-blue pair is active, and white is inactive, so TotalColorCount is 3
    /// while ActiveColorCount is 2.
    /// </summary>
    private const string ThreeEntries = "FFFF0000,1;FF00FF00,FF0000FF,1;FFFFFFFF,0";

    [Fact]
    public void PaletteStringRoundTripsAndGivesActiveColoursOverTime()
    {
        var palette = new PaletteClass();
        palette.String2Palette(ThreeEntries);

        Assert.Equal(ThreeEntries, palette.Palette2String());
        Assert.Equal(3, palette.TotalColorCount);
        Assert.Equal(2, palette.ActiveColorCount);
        Assert.Equal("FFFF0000;FF00FF00,FF0000FF", palette.ActiveColorsString());
        // Active colour 1 runs from lime at the start of the effect to blue at its end.
        Assert.Equal(SKColors.Lime, palette.GetColor(1, 0));
        // Half way from lime (0,255,0) to blue (0,0,255), green falls to 127.5 and blue rises to
        // 127.5, and both read back as 128.
        Assert.Equal(new SKColor(0, 128, 128), palette.GetColor(1, 0.5));
        Assert.Equal(SKColors.Blue, palette.GetColor(1, 1));
    }

    [Fact]
    public void ActiveIndexOutsideTheListGivesWhite()
    {
        var palette = new PaletteClass();
        palette.String2Palette(ThreeEntries);

        // Index 2 is past the two active colours and -1 is below them; both return white instead
        // of throwing.
        Assert.Equal(SKColors.White, palette.GetColor(2, 0));
        Assert.Equal(SKColors.White, palette.GetColor(-1, 0));
        // A palette that was never loaded still reports one active colour.
        Assert.Equal(1, new PaletteClass().ActiveColorCount);
    }

    [Fact]
    public void LastEntryZeroReadsStartColoursOnlyAndShortHexHasNoAlpha()
    {
        var palette = new PaletteClass();
        // The first entry has two colours, FF0000 has only six digits, and the closing "0" does
        // not become an entry, since GetEntry(2) fails.
        palette.String2Palette("FF112233,FF445566,1;FF0000,1;0");

        Assert.True(palette.GetEntry(0, out var start, out var end, out var active));
        Assert.Equal(start, end);
        Assert.True(active);
        Assert.True(palette.GetEntry(1, out start, out _, out _));
        // With no alpha byte in the text, FF0000 reads as red 255 with alpha 0 rather than as
        // opaque red.
        Assert.Equal(new SKColor(0xFF, 0, 0, 0), start);
        Assert.False(palette.GetEntry(2, out _, out _, out _));
    }

    [Fact]
    public void SystemDefaultHasSixEntriesTwoActive()
    {
        var palette = PaletteClass.SystemDefault("Default");

        Assert.Equal("Default", palette.Name);
        Assert.Equal(6, palette.TotalColorCount);
        Assert.Equal(2, palette.ActiveColorCount);
        Assert.Equal(SKColors.Lime, palette.GetColor(1, 0.3));
    }

    [Fact]
    public void XmlAttributeCarriesThePaletteAndAnAbsentOneKeepsIt()
    {
        var text = new StringWriter();
        using (var writer = XmlWriter.Create(text))
        {
            writer.WriteStartElement("palette");
            var source = new PaletteClass();
            source.String2Palette(ThreeEntries);
            // The palette is written into the open palette element, which the reads below take
            // apart again.
            source.WriteXmlCollections(writer, new RALLEREXResult());
            writer.WriteEndElement();
        }

        // The Id given here must survive both reads, which shows that ReadXmlCollections leaves Id
        // alone.
        var copy = new PaletteClass("id-1");
        using (var reader = XmlReader.Create(new StringReader(text.ToString())))
        {
            reader.MoveToContent();
            copy.ReadXmlCollections(reader);
        }

        // This element carries no palette data, and reading it keeps the entries loaded by the
        // first read.
        using (var reader = XmlReader.Create(new StringReader("<palette />")))
        {
            reader.MoveToContent();
            copy.ReadXmlCollections(reader);
        }

        Assert.Equal("id-1", copy.Id);
        Assert.Equal(ThreeEntries, copy.Palette2String());
        // Each parameterless construction gets its own Id.
        Assert.NotEqual(new PaletteClass().Id, new PaletteClass().Id);
    }
}
