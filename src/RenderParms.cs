/*
 * Supplies render settings to effects. The drawable size comes from a RenderTime's full size,
 * halved per axis when mirroring. Palette colour lookups are driven by the time ratio, and there
 * are random-number helpers. The RenderTime is held by reference, so tick changes made on it show
 * up through Time and GetColor.
 */
namespace ZenriVel.Sequence
{
    public class RenderParms : IRenderParms
    {
        private readonly RenderTime time;
        private readonly PaletteClass palette = new PaletteClass(null);

        public RenderParms(RenderTime renderTime)
        {
            time = renderTime;
            // Width and Height are set only through SetMirrorMode, so this call gives them the
            // full size from the start.
            SetMirrorMode(false, false);
        }

        public IRenderTime Time => time;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The double cast keeps the squared sizes out of int arithmetic.
        /// </summary>
        public double DiagLen => Math.Sqrt((double)Height * Height + Width * Width);

        public int MaxDimension => Math.Max(Width, Height);

        public int NumPixels => Width * Height;

        public int ColorCount => palette.ActiveColorCount;

        public Random ThreadSafeRandom => Random.Shared;

        internal void SetMirrorMode(bool mirrorH, bool mirrorV)
        {
            // Halves round up, so a mirrored axis keeps its middle column: a full width of 7 gives
            // 4, and 8 gives 4.
            Width = mirrorH ? (time.FullWidth + 1) / 2 : time.FullWidth;
            Height = mirrorV ? (time.FullHeight + 1) / 2 : time.FullHeight;
        }

        public void UpdatePalette(IEnumerable<ColorPairChecked> paletteEntries) => palette.Load(paletteEntries);

        /// <summary>
        /// Passes RenderTime's progress ratio, which runs from 0 to 1, along with the index.
        /// </summary>
        public SKColor GetColor(int colorIdx) => palette.GetColor(colorIdx, Time.TimeRatio);

        public HSVValue GetHSV(int colorIdx)
        {
            var color = GetColor(colorIdx);
            // SkiaSharp reports hue in degrees from 0 to 360 and saturation and value from 0 to
            // 100. All three are scaled here to 0–1.
            color.ToHsv(out var hue,out var saturation, out var value);
            hue /= 360.0f;
            saturation /= 100.0f; 
            value /= 100.0f;
            return new HSVValue() { Hue = hue, Saturation = saturation, Value = value };
        }

        public SKColor GetStartColor(int activeColorIndex) => GetColorTransition(activeColorIndex).StartColor;

        public SKColor GetEndColor(int activeColorIndex) => GetColorTransition(activeColorIndex).EndColor;

        public ColorPair GetColorTransition(int activeColorIndex) => palette.GetColorTransition(activeColorIndex);

        public SKColor GetTransparentColor(int colorIdx, double alpha01) => ColorUtils.GetTransparentColor(GetColor(colorIdx), alpha01);

        public SKColor GetMultiColorBlend(double n, bool circular)
        {
            // With fewer than two colours there is nothing to blend between, so colour 0 is
            // returned.
            int numColors = ColorCount;
            if (numColors <= 1)
                return GetColor(0);

            // Clamping below 1 keeps index1 in range. Non-circular, index1 never reaches the last
            // colour; circular, it never reaches numColors.
            if (n >= 1.0d)
                n = 0.99999d;
            if (n < 0.0d)
                n = 0.0d;

            // Non-circular spreads n over the gaps between colours, and circular adds a gap from
            // the last colour back to the first. With 3 colours and n 0.75, non-circular gives
            // 1.5, an even mix of colours 1 and 2. Circular gives 2.25, moving from colour 2
            // toward colour 0 by 0.25.
            double position = circular ? n * numColors : n * (numColors - 1);
            int index1 = (int)position;
            SKColor color1 = GetColor(index1);
            SKColor color2 = GetColor((index1 + 1) % numColors);
            double fraction = position - index1;
            return ColorUtils.Get2ColorBlend(color1, color2, fraction);
        }

        public double RandomRange(double bound1, double bound2)
        {
            double min, max;
            // Either argument order works, because the bounds are sorted first. The result lies in
            // [min, max).
            if (bound1 < bound2)
            {
                min = bound1;
                max = bound2;
            }
            else
            {
                min = bound2;
                max = bound1;
            }

            return ThreadSafeRandom.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// A random hue in [0, 1) at full saturation and value.
        /// </summary>
        public HSVValue GetRandomHue() => new HSVValue() { Hue = (float)ThreadSafeRandom.NextDouble(), Saturation = 1.0f, Value = 1.0f };

        public HSVValue GetColorInRange(HSVValue hsv1, HSVValue hsv2)
        {
            // Hue and saturation are each drawn between their own pair of bounds; value is always
            // 1.
            return new HSVValue()
            {
                Hue = (float)RandomRange(hsv1.Hue, hsv2.Hue),
                Saturation = (float)RandomRange(hsv1.Saturation, hsv2.Saturation),
                Value = 1.0f
            };
        }

        public string Palette2String() => palette.Palette2String();

        public void String2Palette(string paletteString) => palette.String2Palette(paletteString);

        public bool GetPaletteEntry(int idx, out SKColor startColor, out SKColor endColor, out bool active) =>
            palette.GetEntry(idx, out startColor, out endColor, out active);
    }
}
