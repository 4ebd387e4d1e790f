/*
 * A parameter holding a list of start/end color pairs, some marked active, using the same two-list
 * layout as PaletteClass. The text format is also the same, except that '-' replaces ',' between
 * fields. It starts from, and Reset returns to, three colors with only red active. Callers read
 * colors by active index, and out-of-range indexes return white.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using ZenriVel.DotNetShared;
using PaletteClass = ZenriVel.Sequence.MotionEffects.PaletteClass;

namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmColors : IParm
    {
        /// <summary>
        /// Separates fields inside an entry; ToString passes it to PaletteClass.Colors2String, and
        /// FromString splits on it.
        /// </summary>
        private const char Separator = '-';

        /// <summary>
        /// Only the first entry is active, so a fresh instance has ActiveColorCount 1.
        /// </summary>
        private static readonly ColorPairChecked[] DefaultColors =
        {
            new(SKColors.Red, SKColors.Red, true),
            new(SKColors.Lime, SKColors.Lime, false),
            new(SKColors.Blue, SKColors.Blue, false),
        };

        private readonly List<int> listActiveColors = new();
        private readonly List<ColorPair> listColors = new();
        private bool enabled = true;

        public ParmColors()
        {
            Reset();
        }

        public event EventHandler? IsEnabledChanged;

        /// <summary>
        /// Reports at least 1 even when nothing is active; the getters then return white for index
        /// 0.
        /// </summary>
        public int ActiveColorCount => Math.Max(listActiveColors.Count, 1);

        public int TotalColorCount => listColors.Count;

        public bool IsEnabled
        {
            get => enabled;
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    IsEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool UsesAudio => false;

        public void Load(IEnumerable<ColorPairChecked> paletteEntries)
        {
            Clear();
            foreach (var paletteEntry in paletteEntries)
            {
                AddEntry(paletteEntry.StartColor, paletteEntry.EndColor, paletteEntry.IsActive);
            }
        }

        public void Reset()
        {
            // Load clears first, so the defaults replace everything.
            Load(DefaultColors);
        }

        public SKColor GetColor(int activeColorIndex, double timeRatio)
        {
            if (activeColorIndex < 0 || activeColorIndex >= listActiveColors.Count)
            {
                return SKColors.White;
            }

            var index = listActiveColors[activeColorIndex];
            var pair = listColors[index];
            // Blends the pair's start and end colors by the time ratio.
            return ColorUtils.Get2ColorBlend(pair.StartColor, pair.EndColor, timeRatio);
        }

        public SKColor GetStartColor(int activeColorIndex)
        {
            if (activeColorIndex < 0 || activeColorIndex >= listActiveColors.Count)
            {
                return SKColors.White;
            }

            var index = listActiveColors[activeColorIndex];
            return listColors[index].StartColor;
        }

        public SKColor GetEndColor(int activeColorIndex)
        {
            if (activeColorIndex < 0 || activeColorIndex >= listActiveColors.Count)
            {
                return SKColors.White;
            }

            var index = listActiveColors[activeColorIndex];
            return listColors[index].EndColor;
        }

        /// <summary>
        /// Yields entries lazily in stored order, reading the lists as enumeration proceeds.
        /// </summary>
        public IEnumerable<ColorPairChecked> GetAllEntries()
        {
            for (var index = 0; index < listColors.Count; index++)
            {
                var pair = listColors[index];
                var active = listActiveColors.Contains(index);
                yield return new ColorPairChecked(pair.StartColor, pair.EndColor, active);
            }
        }

        public void FromString(string stringValue)
        {
            Clear();
            // split the string to get Hexidecimal ARGB colors
            var colorArray = String.IsNullOrEmpty(stringValue) ? Array.Empty<string>() : stringValue.Split(';');

            var updateAlpha = false;

            // When the last ';' item is exactly "0", end colors are not read and each entry uses
            // its start color as its end color.
            if (colorArray.Length > 0 && colorArray[colorArray.Length - 1].Equals("0", StringComparison.Ordinal))
            {
                updateAlpha = true;
            }

            foreach (var colorStr in colorArray)
            {
                var fields = colorStr.Split(Separator);
                if (fields.Length >= 2)
                {
                    // Pads hex to eight digits with leading zeros before parsing.
                    var start = fields[0].PadLeft(8, '0');
                    SKColor nextStartColor;
                    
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

                        // The last field is the active flag, whether the entry has two fields or
                        // three.
                        var isActive = fields[fields.Length - 1].Equals("1", StringComparison.Ordinal);

                        AddEntry(nextStartColor, nextEndColor, isActive);
                    }
                }
            }
        }

        public override string ToString() => PaletteClass.Colors2String(listColors, listActiveColors, Separator);

        private void Clear()
        {
            listActiveColors.Clear();
            listColors.Clear();
        }

        private void AddEntry(SKColor newStartColor, SKColor newEndColor, bool active)
        {
            if (active)
            {
                // The position recorded is the pair's index once it is appended.
                listActiveColors.Add(listColors.Count);
            }

            listColors.Add(new ColorPair(newStartColor, newEndColor));
        }
    }
}
