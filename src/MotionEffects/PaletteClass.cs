/*
 * Holds a named palette of start/end color pairs, some of them marked active, and converts it to
 * and from a text form stored as the "colors" XML attribute. listColors keeps every pair in
 * insertion order, and listActiveColors keeps the positions of the active ones. Callers therefore
 * address colors either by overall index (GetEntry) or by active index (GetColor,
 * GetColorTransition). Clear and AddEntry are the only writers of the lists, and Load and
 * String2Palette clear before adding. Colors2String is also used by ParmColors with a different
 * field separator.
 */
using ZenriVel.DotNetShared.NameIdCollection;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using ZenriVel.DotNetShared;

namespace ZenriVel.Sequence.MotionEffects
{
    [Obfuscation(Exclude = true)]
    public class PaletteClass: SharedObjectBase
    {
        /// <summary>
        /// Separates the fields inside one entry; entries themselves are always separated by ';'.
        /// </summary>
        private const char Separator = ',';

        /// <summary>
        /// Holds positions into listColors, in ascending order because AddEntry appends the current
        /// count.
        /// </summary>
        private readonly List<int> listActiveColors = new ();
        private readonly List<ColorPair> listColors = new ();

        public PaletteClass(string newid = null): base(newid)
        {
        }

        /// <summary>
        /// Reports at least 1 even with no active colors; active index 0 then falls through to the
        /// White fallback in GetColorTransition.
        /// </summary>
        public int ActiveColorCount => Math.Max(listActiveColors.Count, 1);

        public int TotalColorCount => listColors.Count;

        /// <summary>
        /// Six entries; only red and lime are active.
        /// </summary>
        public static PaletteClass SystemDefault(string name)
        {
            var retVal = new PaletteClass {Name = name};
            retVal.AddEntry(SKColors.Red, SKColors.Red, true);
            retVal.AddEntry(SKColors.Lime, SKColors.Lime, true);
            retVal.AddEntry(SKColors.Blue, SKColors.Blue, false);
            retVal.AddEntry(SKColors.Yellow, SKColors.Yellow, false);
            retVal.AddEntry(SKColors.White, SKColors.White, false);
            retVal.AddEntry(SKColors.Black, SKColors.Black, false);
            return retVal;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal void Clear()
        {
            listActiveColors.Clear();
            listColors.Clear();
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal void AddEntry(SKColor newStartColor, SKColor newEndColor, bool active)
        {
            if (active)
            {
                // The new pair's position is the count before it is appended.
                listActiveColors.Add(listColors.Count);
            }

            listColors.Add(new ColorPair(newStartColor, newEndColor));
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public SKColor GetColor(int activeColorIndex, double timeRatio ) => GetColorTransition(activeColorIndex).GetBlendedColor(timeRatio);

        public ColorPair GetColorTransition( int activeColorIndex )
        {
            if (activeColorIndex < 0 || activeColorIndex >= listActiveColors.Count)
            {
                // Any out-of-range active index, including every index when none are active,
                // yields white instead of throwing.
                return ColorPair.White;
            }

            var index = listActiveColors[activeColorIndex];
            return listColors[index];
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public bool GetEntry(int allColorIndex, out SKColor startColor, out SKColor endColor, out bool active)
        {
            if (allColorIndex >= 0 && allColorIndex < listColors.Count)
            {
                startColor = listColors[allColorIndex].StartColor;
                endColor = listColors[allColorIndex].EndColor;
                // Contains scans the active list, so each lookup is linear in the number of active
                // colors.
                active = listActiveColors.Contains(allColorIndex);
                return true;
            }

            // Out-of-range indexes give black colors, inactive, and false.
            startColor = SKColors.Black;
            endColor = SKColors.Black;
            active = false;
            return false;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public string Palette2String() => Colors2String(listColors, listActiveColors, Separator);

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public string ActiveColorsString()
        {
            var colorString = new StringBuilder();
            for (var i = 0; i < listColors.Count; i++)
            {
                if (listActiveColors.Contains(i))
                {
                    if (colorString.Length > 0)
                    {
                        colorString.Append(';');
                    }

                    var start = ColorUtils.ToHexARGB(listColors[i].StartColor);
                    var end = ColorUtils.ToHexARGB(listColors[i].EndColor);
                    if (start.Equals(end, StringComparison.Ordinal))
                    {
                        colorString.Append(start);
                    }
                    else
                    {
                        colorString.Append(start + "," + end );
                    }
                }
            }

            return colorString.ToString();
        }

        /// <summary>
        /// Replaces the whole palette with the given entries, in order.
        /// </summary>
        public void Load(IEnumerable<ColorPairChecked> paletteEntries)
        {
            Clear();
            foreach (var paletteEntry in paletteEntries)
            {
                AddEntry(paletteEntry.StartColor, paletteEntry.EndColor, paletteEntry.IsActive);
            }
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public void String2Palette(string paletteString)
        {
            Clear();

            // split the string to get Hexidecimal ARGB colors
            var colorArray = String.IsNullOrEmpty(paletteString) ? Array.Empty<string>() : paletteString.Split(';');

            var updateAlpha = false;

            // When the last ';' item is exactly "0", every entry takes its start color as its end
            // color. That item has only one field, so it adds no entry.
            if (colorArray.Length > 0 && colorArray[colorArray.Length - 1].Equals("0", StringComparison.Ordinal))
            {
                updateAlpha = true;
            }

            foreach (var colorStr in colorArray)
            {
                var fields = colorStr.Split(',');
                // Items with fewer than two fields, such as a lone color, are skipped.
                if (fields.Length >= 2)
                {
                    // Hex shorter than eight digits is padded with leading zeros before parsing.
                    var start = fields[0].PadLeft(8, '0');
                    SKColor nextStartColor;

                    // An entry whose start color fails to parse is dropped completely.
                    if (SKColor.TryParse(start, out nextStartColor))
                    {
                        SKColor nextEndColor = nextStartColor;
                        if (!updateAlpha && fields.Length >= 3)
                        {
                            if (!SKColor.TryParse(fields[1].PadLeft(8, '0'), out nextEndColor))
                            {
                                nextEndColor = nextStartColor;
                            }
                        }

                        // The active flag is always the last field, so "start,1" and "start,end,0"
                        // are both read correctly.
                        var isActive = fields[fields.Length - 1].Equals("1", StringComparison.Ordinal);

                        AddEntry(nextStartColor, nextEndColor, isActive);
                    }
                }
            }
        }

        public override void WriteXmlCollections(System.Xml.XmlWriter writer, RALLEREXResult result)
        {
            var paletteString = Colors2String(listColors, listActiveColors, Separator);
            writer.WriteAttributeString("colors", paletteString);
        }

        /// <summary>
        /// A missing or empty attribute leaves the current palette unchanged rather than clearing
        /// it.
        /// </summary>
        public override string ReadXmlCollections(System.Xml.XmlReader reader)
        {
            var paletteString = reader.GetAttribute("colors");
            if (!String.IsNullOrEmpty(paletteString))
            {
                String2Palette(paletteString);
            }
            return null;
        }

        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        internal static string Colors2String(List<ColorPair> listColors, List<int> listActiveColors, char separator)
        {
            var paletteString = new StringBuilder();
            for (var i = 0; i < listColors.Count; i++)
            {
                if (paletteString.Length > 0)
                {
                    paletteString.Append(';');
                }

                var active = listActiveColors.Contains(i) ? "1" : "0";
                var start = ColorUtils.ToHexARGB(listColors[i].StartColor);
                var end = ColorUtils.ToHexARGB(listColors[i].EndColor);

                if (start.Equals(end, StringComparison.Ordinal))
                {
                    paletteString.Append(start + separator + active);
                }
                else
                {
                    paletteString.Append(start + separator + end + separator + active);
                }
            }
            return paletteString.ToString();
        }
    }
}
