/*
 * Draws an animated flame layer along any mix of the four buffer edges, in one of two styles
 * picked each frame by the style parameter. The original style keeps a grid of palette indices.
 * Each frame it reseeds the enabled edges with hot values, then fills the grid inward ring by ring
 * by averaging the previous ring and cooling it at random, and maps the indices through a
 * 200-entry palette. The second style runs a flat grid per orientation, one for top/bottom and one
 * for left/right, moving each pixel one row away from its fuel row with random sideways drift and
 * decay, then alpha-blends it mirrored onto each enabled edge. The simulations, palettes and
 * output buffer persist between frames until ResetStateInner drops them.
 */
using System;
using System.Reflection;
using System.Threading;
using SkiaSharp;
using ZenriVel.DotNetShared;
using static ZenriVel.DotNetShared.ColorUtils;

namespace ZenriVel.Sequence.MotionEffects
{
    [Obfuscation(Exclude = true)]
    internal sealed class EffectFire : EffectBaseRALLEREX
    {
        /// <summary>
        /// The original style uses the integer value as a divisor of its cooling step; the second
        /// style uses the 0–1 fraction to size its palette.
        /// </summary>
        private readonly ParmStartStop height = new("Height", 10, 100, "Low", "High", null, true);
        private readonly ParmStartStop hueShift = new("Hue Shift", 0, 360, "0°", "360°", null, true);
        /// <summary>
        /// Render divides this by Maximum, so the range becomes a signed hue drift of -1..1 of a
        /// full turn across the palette.
        /// </summary>
        private readonly ParmStartStop hueVariation = new("Hue Variation", -24, 24, "reverse", "normal", null, true);
        private readonly ParmStartStop baseSaturation = new("Base Saturation", 0, 100, "white", "vivid", null, true);
        private readonly ParmSides sides = new("Sides");
        private readonly ParmEnum<FireStyle> style = new("Style");

        /// <summary>
        /// Top and bottom both draw these same pixels, mirrored.
        /// </summary>
        private readonly DoomFire doomFireV = new();
        /// <summary>
        /// Run with width and height swapped, so its rows run along x; left and right both draw it,
        /// mirrored.
        /// </summary>
        private readonly DoomFire doomFireH = new();
        private readonly OriginalFire originalFire = new();

        /// <summary>
        /// Reused across frames by both styles.
        /// </summary>
        private RenderRgbArray? buffer;

        /// <summary>
        /// Reports zero; every drawn color comes from palettes built from the hue and saturation
        /// parameters.
        /// </summary>
        public override int MaxColorsUsed => 0;

        protected override IParm[] GetParmsStorage()
        {
            // The order here differs from GetParmsUI, so the two arrays are built separately.
            return new IParm[] { height, hueShift, sides, style, hueVariation, baseSaturation };
        }

        public override object[] GetParmsUI()
        {
            return new object[] { style, height, hueShift, hueVariation, baseSaturation, sides };
        }

        public override void ReleaseResources()
        {

        }

        [Obfuscation(Exclude = false)]
        public override IRenderResult? Render(IRenderParms renderParms, CancellationToken token)
        {

            // Any style other than fire2 falls through to the original renderer.
            if (style.Value == FireStyle.fire2)
            {
                return RenderDoomFire(renderParms);
            }

            return RenderOriginalFire(renderParms);
        }

        /// <summary>
        /// Buffer holds palette indices in [0, PaletteMax], indexed [x, y] with y = 0 as the edge
        /// seeded for the bottom side; each Render rewrites the whole grid and Palette maps it to
        /// colors.
        /// </summary>
        private class OriginalFire
        {
            private const int PaletteSize = 200;
            private const int PaletteMax = PaletteSize - 1;

            /// <summary>
            /// NaN-free sentinels far from any parameter value, so the first Render always builds
            /// the palette.
            /// </summary>
            private double lastHueShift = double.MinValue;
            private double lastHueVariation = double.MinValue;
            private double lastBaseSaturation = double.MinValue;

            public int[,]? Buffer { get; private set; }
            public SKColor[] Palette { get; } = new SKColor[PaletteSize];

            public void Clear()
            {
                Buffer = null;
            }
            
            /// <summary>
            /// Callers must pass at least one enabled side: the fill loop only ends because each
            /// enabled side moves its gutter inward on every pass.
            /// </summary>
            public void Render(int bufferWi, int bufferHt, bool sideLeft, bool sideRight, bool sideTop, bool sideBottom, int fireHeight, double hueShift01, double hueVariation11, double baseSaturation01)
            {
                int maxHt = bufferHt - 1;
                int maxWi = bufferWi - 1;

                // Reallocates only when the size changes; otherwise the old grid is reused, and it
                // is fully overwritten below.
                if (Buffer == null || Buffer.GetUpperBound(0) != maxWi || Buffer.GetUpperBound(1) != maxHt)
                {
                    Buffer = new int[bufferWi, bufferHt];
                }

                // Inclusive bounds of the region still to fill; each seeded edge is excluded from
                // it at once.
                int gutterLeft = 0;
                int gutterRight = maxWi;
                int gutterBottom = 0;
                int gutterTop = maxHt;

                int max;
                if (sideBottom)
                {
                    for (int i = 0; i < bufferWi; i++)
                    {
                        // Even cells get 190..199 and odd cells 100..149, so the seeded edge
                        // alternates hot and warm and flickers between frames.
                        Buffer[i, 0] = i % 2 == 0 ? PaletteMax - 9 + Random.Shared.Next(10) : 100 + Random.Shared.Next(50);
                    }
                    gutterBottom = 1;
                }

                if (sideTop)
                {
                    for (int i = 0; i < bufferWi; i++)
                    {
                        Buffer[i, maxHt] = i % 2 == 0 ? PaletteMax - 9 + Random.Shared.Next(10) : 100 + Random.Shared.Next(50);
                    }

                    gutterTop = maxHt - 1;
                }

                if (sideLeft)
                {
                    for (int i = 0; i < bufferHt; i++)
                    {
                        Buffer[0, i] = i % 2 == 0 ? PaletteMax - 9 + Random.Shared.Next(10) : 100 + Random.Shared.Next(50);
                    }
                    gutterLeft = 1;
                }

                if (sideRight)
                {
                    for (int i = 0; i < bufferHt; i++)
                    {
                        Buffer[maxWi, i] = i % 2 == 0 ? PaletteMax - 9 + Random.Shared.Next(10) : 100 + Random.Shared.Next(50);
                    }
                    gutterRight = maxWi - 1;
                }

                // Cooling step per ring. Example: height 50 on a 50-row vertical fire gives 25500
                // / 50 = 510, then 510 / 50 = 10 indices per ring, so a larger height cools more
                // slowly and reaches further.
                if (!sideLeft && !sideRight)
                {
                    // VERTICAL
                    max = (25500 / bufferHt) / fireHeight;
                }
                else if (!sideTop && !sideBottom)
                {
                    // HORIZONTAL
                    max = (25500 / bufferWi) / fireHeight;
                }
                else
                {
                    // MIXED
                    max = (25500 / Math.Min(bufferHt, bufferWi)) / fireHeight;
                }

                // Each pass adds one ring, in the order bottom, left, top, right, with each new
                // cell read from the layer just outside it.
                while (gutterLeft <= gutterRight && gutterBottom <= gutterTop)
                {
                    if (sideBottom)
                    {
                        for (int x = gutterLeft; x <= gutterRight; x++)
                        {
                            int v1;
                            int v2;
                            // A neighbour off the grid becomes -1 so CalcIndex leaves it out of
                            // the average.
                            if (x > 0) v1 = Buffer[x - 1, gutterBottom - 1]; else v1 = -1;
                            if (x + 1 < bufferWi) v2 = Buffer[x + 1, gutterBottom - 1]; else v2 = -1;
                            int paletteIndex = (CalcIndex(v1, v2, Buffer[x, gutterBottom - 1]));
                            // Zero means burnt out and stays zero, so a dead cell never reignites
                            // within a frame.
                            if (paletteIndex > 0)
                            {
                                // With 20% odds the cell heats by max, otherwise it cools by max,
                                // then it is clamped to the palette range; on average it cools by
                                // 0.6 × max per ring.
                                paletteIndex = (paletteIndex + ((Random.Shared.Next(100) < 20) ? max : -max));
                                paletteIndex = (Math.Max(0, Math.Min(paletteIndex, PaletteMax)));
                            }
                            Buffer[x, gutterBottom] = paletteIndex;
                        }
                        gutterBottom++;
                    }
                    if (sideLeft)
                    {
                        // The bottom pass has already moved gutterBottom up, so this column starts
                        // one row higher and leaves the corner written by the bottom pass.
                        for (int y = gutterBottom; y <= gutterTop; y++)
                        {
                            int v1;
                            int v2;
                            // Reads from the column just outside the gutter, using its diagonal
                            // and straight neighbours.
                            if (y > 0) v1 = Buffer[gutterLeft - 1, y - 1]; else v1 = -1;
                            if (y + 1 < bufferHt) v2 = Buffer[gutterLeft - 1, y + 1]; else v2 = -1;
                            int paletteIndex = (CalcIndex(v1, v2, Buffer[gutterLeft - 1, y]));
                            if (paletteIndex > 0)
                            {
                                paletteIndex = (paletteIndex + ((Random.Shared.Next(100) < 20) ? max : -max));
                                paletteIndex = (Math.Max(0, Math.Min(paletteIndex, PaletteMax)));
                            }
                            Buffer[gutterLeft, y] = paletteIndex;
                        }
                        gutterLeft++;
                    }

                    if (sideTop)
                    {
                        // Same as the bottom pass, but reads from the row above and walks down.
                        for (int x = gutterLeft; x <= gutterRight; x++)
                        {
                            int v1;
                            int v2;
                            if (x > 0) v1 = Buffer[x - 1, gutterTop + 1]; else v1 = -1;
                            if (x + 1 < bufferWi) v2 = Buffer[x + 1, gutterTop + 1]; else v2 = -1;
                            int paletteIndex = (CalcIndex(v1, v2, Buffer[x, gutterTop + 1]));
                            if (paletteIndex > 0)
                            {
                                paletteIndex = (paletteIndex + ((Random.Shared.Next(100) < 20) ? max : -max));
                                paletteIndex = (Math.Max(0, Math.Min(paletteIndex, PaletteMax)));
                            }
                            Buffer[x, gutterTop] = paletteIndex;
                        }
                        gutterTop--;
                    }
                    if (sideRight)
                    {
                        // Same as the left pass, but reads from the column to the right and walks
                        // left.
                        for (int y = gutterBottom; y <= gutterTop; y++)
                        {
                            int v1;
                            int v2;
                            if (y > 0) v1 = Buffer[gutterRight + 1, y - 1]; else v1 = -1;
                            if (y + 1 < bufferHt) v2 = Buffer[gutterRight + 1, y + 1]; else v2 = -1;
                            int paletteIndex = (CalcIndex(v1, v2, Buffer[gutterRight + 1, y]));
                            if (paletteIndex > 0)
                            {
                                paletteIndex = (paletteIndex + ((Random.Shared.Next(100) < 20) ? max : -max));
                                paletteIndex = (Math.Max(0, Math.Min(paletteIndex, PaletteMax)));
                            }
                            Buffer[gutterRight, y] = paletteIndex;
                        }
                        gutterRight--;
                    }
                }

                // Create/Update palette
                if (Math.Abs(lastHueShift - hueShift01) > 0.001 ||
                    Math.Abs(lastHueVariation - hueVariation11) > 0.001 ||
                    Math.Abs(lastBaseSaturation - baseSaturation01) > 0.001)
                {
                    // The palette is rebuilt only when a parameter has moved by more than 0.001
                    // since the last build, and it is rebuilt after the grid has been filled.
                    InitPalette((float)hueShift01, (float)hueVariation11, (float)baseSaturation01);
                    lastHueShift = hueShift01;
                    lastHueVariation = hueVariation11;
                    lastBaseSaturation = baseSaturation01;
                }

            }

            /// <summary>
            /// Lower half: fade-in of the base hue. Upper half: opaque hue run whose saturation
            /// falls toward baseSat01 near the top.
            /// </summary>
            [Obfuscation(Exclude = false)]
            private void InitPalette(float baseHue01, float hueWidth11, float baseSat01)
            {
                // At 0-99 is the alpha black graduation
                var c = HSV.Hue2Color(baseHue01);
                // Indices 0..99 pass the base-hue color and i / 100 to AdjustAlpha, so index 0
                // gets fraction zero and the ramp rises toward index 99.
                for (int i = 0; i < 100; i++)
                {
                    var alpha01 = (i) / 100d;
                    Palette[i] = AdjustAlpha(c, alpha01);
                }


                HSVValue hsv = new HSVValue();
                hsv.Hue = baseHue01;
                hsv.Saturation = 1;
                hsv.Value = 1;

                // The per-index hue step. Example: the default variation 4 gives hw = 4 / 24 ≈
                // 0.167, hueAdj ≈ 0.00167, so hue drifts about 60° across indices 100..199.
                var hueAdj = hueWidth11 / 100;
                for (int i = 100; i < 200; i++)
                {
                    // From 150 up, saturation goes linearly from 1 toward baseSat01, reaching 1 +
                    // (baseSat01 − 1) × 49/50 at index 199.
                    if (i >= 150)
                    {
                        var adj = (i - 150) / 50f;
                        hsv.Saturation = 1 + (baseSat01 - 1) * adj;
                    }

                    Palette[i] = hsv.ToColor();

                    hsv.Hue += hueAdj;
                    // Keeps the hue inside (-1, 1) for positive and negative variation.
                    if (hsv.Hue >= 1) hsv.Hue -= 1;
                    if (hsv.Hue <= -1) hsv.Hue += 1;
                }
            }

            /// <summary>
            /// Weighted average where the centre value v3 counts twice, through v0. Negative inputs
            /// are skipped. Example: (120, -1, 150) gives (120 + 150 + 150) / 3 = 140 after integer
            /// division.
            /// </summary>
            [Obfuscation(Exclude = false)]
            private static int CalcIndex(int v1, int v2, int v3)
            {
                int count = 0;
                int vNew = 0;
                int v0 = v3;

                if (v1 >= 0)
                {
                    vNew += v1;
                    count++;
                }
                if (v2 >= 0)
                {
                    vNew += v2;
                    count++;
                }
                if (v3 >= 0)
                {
                    vNew += v3;
                    count++;
                }
                if (v0 >= 0)
                {
                    vNew += v0;
                    count++;
                }

                // Only reached when v3 is negative and so are both neighbours.
                if (count <= 0) return 0;
                return (vNew / count);
            }
        }

        /// <summary>
        /// Pixels is a row-major grid of palette indices whose last row is the fuel row; each
        /// Render moves the flame one row toward row 0.
        /// </summary>
        private class DoomFire
        {
            public int[]? Pixels { get; private set; }
            public PreMultColor[]? Palette { get; private set; }

            private double lastHueShift = double.MinValue;
            private double lastHueVariation = double.MinValue;
            private double lastBaseSaturation = double.MinValue;

            public void Clear()
            {
                Palette = null;
                Pixels = null;
            }
            public void Render(int bufferWi, int bufferHt, double fireHeight, double hueShift01, double hueVariation11, double baseSaturation01)
            {
                // Palette length sets how many decay steps the flame survives. Example: height 0.5
                // over 100 rows gives round(33) = 33 entries, at least 1.
                int paletteSize = Math.Max(1, Convert.ToInt32(fireHeight * 0.66 * bufferHt));

                bool repaint = false;
                // A size change or a parameter move of more than 0.001 rebuilds the palette and
                // forces a reseed.
                if (Palette == null ||
                    paletteSize != Palette.Length ||
                    Math.Abs(lastHueShift - hueShift01) > 0.001 ||
                    Math.Abs(lastHueVariation - hueVariation11) > 0.001 ||
                    Math.Abs(lastBaseSaturation - baseSaturation01) > 0.001)
                {
                    Palette = CreateDoomPalette(paletteSize, (float)hueShift01, (float)hueVariation11, (float)baseSaturation01);
                    repaint = true;

                    lastHueShift = hueShift01;
                    lastHueVariation = hueVariation11;
                    lastBaseSaturation = baseSaturation01;
                }

                bool recreate = false;
                int total = bufferHt * bufferWi;
                // A new array is all zeros, which is index 0, the transparent end.
                if (Pixels == null || total != Pixels.Length)
                {
                    Pixels = new int[total];
                    recreate = true;
                }

                if (repaint || recreate)
                {
                    int topColor = Palette.Length - 1;
                    // Only clear bottom row
                    int bottomRowOffset = (bufferHt - 1) * bufferWi;
                    // Seeds the fuel row with the hottest index; other rows keep their values.
                    for (int i = 0; i < bufferWi; i++)
                    {
                        Pixels[bottomRowOffset + i] = topColor;
                    }

                    // Higher/lower fire palette, unlikely we use
                    // this type of effect.  Sanitize values.
                    if (!recreate)
                    {
                        // A smaller palette can leave old indices beyond its end, so every pixel
                        // is clamped to the new top index.
                        for (int i = 0; i < Pixels.Length; i++)
                        {
                            if (Pixels[i] > topColor) Pixels[i] = topColor;
                        }
                    }
                }


                // Copies one source pixel into the row above it, at offset − bufferWi.
                void SpreadFire(int pixel, int curSrc, int counter, int srcOffset, ref int spreadRand)
                {
                    if (Pixels == null) return;

                    if (pixel > 0)
                    {
                        int rnd = Random.Shared.Next(4);
                        spreadRand = (spreadRand + 2) & 0xFF;
                        // The target column is counter + 1 − rnd, wrapped around the width, so the
                        // flame drifts by −2..+1 columns.
                        int fireOffset = curSrc + (counter - rnd + 1 + bufferWi) % bufferWi;

                        // An odd rnd lowers the value by one, so a pixel cools with 50% odds per
                        // row.
                        Pixels[fireOffset - bufferWi] = pixel - (rnd & 1);
                    }
                    else
                    {
                        // A burnt-out pixel clears the cell straight above it.
                        Pixels[srcOffset - bufferWi] = (0);
                    }
                }

                int spreadRand = Random.Shared.Next(255);

                // Sources are taken one row, then pairs of rows, giving 2 × max − 1 rows. Example:
                // 10 rows means rows 1..9; 11 rows start at row 2 because start adds one row.
                int max = bufferHt / 2;
                int start = (bufferHt % 2 == 0 ? 0 : bufferWi);

                for (int counter = 0; counter < bufferWi; counter++)
                {
                    int curSrc = bufferWi + start;

                    int srcOffset = curSrc + counter;

                    // For a height of 1 the first source already lies past the end of the array,
                    // so the column is skipped.
                    if (srcOffset < Pixels.Length)
                    {
                        int pixel = Pixels[srcOffset];
                        SpreadFire(pixel, curSrc, counter, srcOffset, ref spreadRand); // 0

                        curSrc += bufferWi;
                        srcOffset += bufferWi;

                        for (int i = 1; i < max; i++)
                        {
                            pixel = Pixels[srcOffset]; // 1
                            SpreadFire(pixel, curSrc, counter, srcOffset, ref spreadRand);

                            // The next row is read before the current row is overwritten by the
                            // following spread, so each frame moves the flame by exactly one row.
                            pixel = Pixels[srcOffset + bufferWi];

                            curSrc += bufferWi;
                            srcOffset += bufferWi;

                            SpreadFire(pixel, curSrc, counter, srcOffset, ref spreadRand); // 2

                            curSrc += bufferWi;
                            srcOffset += bufferWi;
                        }
                    }
                }

            }


            /// <summary>
            /// Index 0 is the burnt-out end and the last index is the fuel color. Position p = i /
            /// (size − 1) sets hue, saturation and alpha.
            /// </summary>
            private static PreMultColor[] CreateDoomPalette(int paletteSize, float baseHue01, float hueWidth, float baseSaturation01)
            {
                PreMultColor[] newPalette = new PreMultColor[paletteSize];

                for (int i = 0; i < paletteSize; i++)
                {
                    float ptPerc01;
                    if (paletteSize < 2)
                    {
                        // A one-entry palette is treated as all fuel.
                        ptPerc01 = 1;
                    }
                    else
                    {
                        ptPerc01 = (float)i / (paletteSize - 1);
                    }

                    // Hue is (1 + base + width × p) % 1. Adding 1 keeps the sum non-negative for
                    // widths down to -1, because C# % keeps the sign of a negative operand.
                    HSVValue hsv = new();

                    // Hue variation across 360 degrees
                    hsv.Hue = (1 + baseHue01 + hueWidth * ptPerc01) % 1;

                    // Saturation by position of the flame
                    // Open flame is vibrant, burnin is filling with white and black
                    if (ptPerc01 < 0.01f)
                    {
                        // The coolest 1% is white.
                        hsv.Saturation = 0;
                    }
                    else if (ptPerc01 < 0.44f)
                    {
                        // Saturation rises from about 0.76 to 0.96 across the lower flame.
                        hsv.Saturation = 0.76f + 0.46f * ptPerc01;
                    }
                    else if (ptPerc01 < 0.875f)
                    {
                        // Saturation falls to 0.7325 at p = 0.875, which matches the start of the
                        // next segment.
                        hsv.Saturation = 1.17f - 0.5f * ptPerc01;
                    }
                    else
                    {
                        // The hottest eighth goes linearly from 0.7325 to baseSaturation01 at p =
                        // 1.
                        hsv.Saturation = 0.7325f + (baseSaturation01 - 0.7325f) * (ptPerc01 - 0.875f) / 0.125f;
                    }
                    hsv.Value = 1;


                    // Gutters for transparency
                    float alpha;
                    // Alpha rises to about 0.87 at p = 0.333, eases to about 0.71 at 0.875, then
                    // reaches 1.0 at p = 1. Example: p = 0.5 gives 0.825.
                    if (ptPerc01 < 0.333f)
                    {
                        alpha = 2.6f * ptPerc01;
                    }
                    else if (ptPerc01 < 0.875f)
                    {
                        alpha = 0.97f - 0.29f * ptPerc01;
                    }
                    else
                    {
                        alpha = (2.32f * ptPerc01) - 1.32f;
                    }

                    newPalette[i] = new PreMultColor(hsv.ToColor(), alpha);
                }

                return newPalette;
            }



        }

        public override void ResetParms()
        {
            // The default variation of 4 is 4/24 of a hue turn once Render scales it.
            height.SetLockedValue(50);
            hueShift.SetLockedValue(0);
            hueVariation.SetLockedValue(4);
            baseSaturation.SetLockedValue(baseSaturation.Maximum);
            sides.Update(false, false, false, true);
        }

        protected override void ResetStateInner()
        {
            // Drops the grids, and the doom palettes, so the next frame reseeds from scratch.
            originalFire.Clear();
            doomFireV.Clear();
            doomFireH.Clear();
        }

        private IRenderResult? RenderOriginalFire(IRenderParms renderParms)
        {
            // Actual calculation start --------------------------------------------------

            int h = renderParms.Height;
            int w = renderParms.Width;

            // The no-sides check also guards OriginalFire.Render, whose fill loop needs an enabled
            // side to end.
            if (h <= 0 || w <= 0 || sides.None)
            {
                return null;
            }

            int fireHeight = height.GetValue(renderParms.Time);
            double hue = hueShift.GetValue01(renderParms.Time);
            // Scaled to -1..1 by the parameter's maximum of 24.
            double hw = (double)hueVariation.GetValue(renderParms.Time) / hueVariation.Maximum;
            double bs = baseSaturation.GetValue01(renderParms.Time);
            originalFire.Render(w, h, sides.Left, sides.Right, sides.Top, sides.Bottom, fireHeight, hue, hw, bs);

            // Draw result.
            RenderRgbArray.CheckAndClear(renderParms, ref buffer);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Every cell is overwritten with its palette color, so no earlier frame shows
                    // through.
                    var c = originalFire.Palette[originalFire.Buffer[x, y]];
                    buffer.SetColor(x, y, c);
                }
            }

            return buffer;
        }

        private IRenderResult? RenderDoomFire(IRenderParms renderParms)
        {
            int h = renderParms.Height;
            int w = renderParms.Width;

            if (h <= 0 || w <= 0 || sides.None)
            {
                return null;
            }

            // Actual calculation start --------------------------------------------------

            double ht = height.GetValue01(renderParms.Time);
            double hue = hueShift.GetValue01(renderParms.Time);
            double hw = (double)hueVariation.GetValue(renderParms.Time) / hueVariation.Maximum;
            double bs = baseSaturation.GetValue01(renderParms.Time);

            RenderRgbArray.CheckAndClear(renderParms, ref buffer);

            // Draw V sides: Top / Bottom
            if (sides.Bottom || sides.Top)
            {
                // Only stepped while a vertical side is on, so this simulation pauses otherwise.
                doomFireV.Render(w, h, ht, hue, hw, bs);

                var pixels = doomFireV.Pixels;
                var palette = doomFireV.Palette;

                if (pixels != null && palette != null)
                {
                    for (int y = 0; y < h; y++)
                    {
                        int row = y * w;
                        // The fuel row (y = h − 1) lands at desty = 0, the same edge the original
                        // style seeds for the bottom side.
                        int desty = h - y - 1;
                        for (int i = 0; i < w; i++)
                        {
                            int c = pixels[row + i];

                            // Alpha blending lets the vertical and horizontal flames overlap.
                            if (sides.Bottom)
                                buffer.Bitmap.AlphaBlend(i, desty, palette[c]);
                            if (sides.Top)
                                buffer.Bitmap.AlphaBlend(i, y, palette[c]);
                        }
                    }
                }
            }

            // Draw H sides: Left / Right
            if (sides.Left || sides.Right)
            {
                // Width and height are swapped, so each array row of h entries is one screen
                // column and the fuel column is x = w − 1.
                doomFireH.Render(h, w, ht, hue, hw, bs);

                var pixels = doomFireH.Pixels;
                var palette = doomFireH.Palette;

                if (pixels != null && palette != null)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int col = x * h;
                        // Left mirrors the fuel column onto x = 0; Right draws it unmirrored at x
                        // = w − 1.
                        int destx = w - x - 1;
                        for (int i = 0; i < h; i++)
                        {
                            int c = pixels[col + i];

                            if (sides.Right)
                                buffer.Bitmap.AlphaBlend(x, i, palette[c]);
                            if (sides.Left)
                                buffer.Bitmap.AlphaBlend(destx, i, palette[c]);
                        }
                    }
                }
            }

            return buffer;
        }

        [Obfuscation(Exclude = true)]
        private enum FireStyle
        {
            /// <summary>
            /// Selects the grid-averaging renderer; fire2 selects the row-spreading one.
            /// </summary>
            original,
            fire2
        }
    }
}
