using ZenriVel.DotNetShared.Color;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZenriVel.Sequence.MotionEffects
{
    /// <summary>
    /// RGB buffer tied to an effect with timing information.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class EffectBufferClass : RgbArrayClass, IEffectBuffer, IRenderTime
    {
        private readonly PaletteClass palette;

        public EffectBufferClass(int width, int height) : base(width, height)
        {
            palette = new PaletteClass(null);
            StartTick = 0;
            TimeRatio = 0;
        }

        /// <summary>
        /// The current time in the effect in milliseconds.
        /// So this will always start at zero.
        /// </summary>
        public int EffectTime => (AbsoluteTick - StartTick) * EffectConstants.TimerMilliseconds;

        /// <summary>
        /// The current "absolute" time in the sequence in milliseconds.
        /// </summary>
        public int SequenceTime => AbsoluteTick * EffectConstants.TimerMilliseconds;

        // Stored as the end tick of the effect.
        private int _expectedTicks = 0;
        /// <summary>
        /// Stored as an absolute end tick, so changing StartTick later changes the duration this
        /// returns.
        /// </summary>
        public int ExpectedTicks { get => _expectedTicks - StartTick;
            // Assign after SetTiming: the end tick is computed from the StartTick current at
            // assignment time.
            set => _expectedTicks = StartTick + value;  // Here, "value" is just the duration.
        }

        private int _startTick = 0;
        public int StartTick { get => _startTick;
            private set => _startTick = value;
        }

        // _absoluteTick is the current tick into the sequence (not just the effect).
        private int _absoluteTick = 0;
        public int AbsoluteTick { get => _absoluteTick;
            set {
                _absoluteTick = value;

                // Calculate our TimeRatio
                long longEffectLength = ExpectedTicks;
                // The +1 makes the last tick reach 1.0; for example, 10 expected ticks at effect
                // tick 4 give (4+1)/10 = 0.5. TimeRatio is only recomputed here, so set timing
                // before AbsoluteTick.
                TimeRatio = (longEffectLength <= 0 || _absoluteTick < 0) ? 
                        0.0 : Math.Min(1.0, (_absoluteTick - StartTick + 1.0) / longEffectLength);
            }
        }

        private IAudioEffectData _audioData;
        public IAudioEffectData AudioData { get => _audioData;
            set => _audioData = value;
        }

        // Get the current sample power for this tick.  This is used by the
        // preview object and the LevelShow effect, both of which need to
        // make extensive audio calculations each tick.  That calculation
        // would be done once per preview if this were not here.
        // Returns normalized lookahead sample power.
        public float CurrentAudioPower 
        {
            get {
                if (this.AudioData != null)
                {
                    // Computed per call; callers needing it repeatedly within a tick should cache
                    // the value.
                    return this.AudioData.GetAudioPower(this.SequenceTime);
                }
                return 0f;
            }
        }

        public int ColorCount => palette.ActiveColorCount;  // Used in color cycle effect

        public double DiagLen => Math.Sqrt((double)Height * Height + Width * Width);

        private double _timeRatio = 0;

        /// <summary>
        /// Fraction (0 to 1) of the time the effect is complete.
        /// </summary>
        public double TimeRatio { get => _timeRatio;
            private set => _timeRatio = value;
        }

#nullable enable
        public Random ThreadSafeRandom => RandomProvider.GetThreadRandom();
#nullable disable

        /// <summary>
        /// Duration in milliseconds
        /// </summary>
        public int EffectDuration => ExpectedTicks * EffectConstants.TimerMilliseconds;

        public ColorBlend GetColorBlend(float startPosition, float endPosition, bool reverse)
        {
            // Forces end to be at least 0.001 above start and no more than 1, then start to be
            // between 0 and end minus 0.001.
            endPosition = Math.Min(1, Math.Max(startPosition + 0.001f, endPosition));
            startPosition = Math.Max(0, Math.Min(endPosition - 0.001f, startPosition));
            List<System.Drawing.Color> colors = new List<System.Drawing.Color>();
            List<float> positions = new List<float>();

            // Pad in from outside the range as long as we aren't right against the start
            if (startPosition > 0.002f)
            {
                // Black from 0 up to just before the span, so the blend is dark outside it.
                colors.Add(System.Drawing.Color.Black);
                positions.Add(0);
                colors.Add(System.Drawing.Color.Black);
                positions.Add(startPosition - 0.001f);
            }
            else
            {
                // There's room for less than a 1% pad inside.
                startPosition = 0;
            }

            float spanSize = endPosition - startPosition;
            // At least two stops, so with zero or one palette colour the divisor below is never
            // zero.
            int numBlendColors = Math.Max(2, ColorCount);
            // For example, span 0.5 with 3 colours gives stops 0.25 apart.
            float inc = spanSize / (numBlendColors - 1);
            for (int i = 0; i < numBlendColors; i++)
            {
                positions.Add(startPosition);
                startPosition += inc;
                int j = reverse ? numBlendColors - 1 - i : i;
                colors.Add(GetColor(j));
            }

            // Pad on the outside
            float last = positions[positions.Count - 1];
            // Adds black padding only when there is room after the last stop; positions must end
            // at 1 for ColorBlend.
            if (last < 0.998f)
            {
                colors.Add(System.Drawing.Color.Black);
                positions.Add(last + 0.001f);
                colors.Add(System.Drawing.Color.Black);
                positions.Add(1f);
            }

            return new ColorBlend { Colors = colors.ToArray(), Positions = positions.ToArray() };
        }

        /// <summary>
        /// Blend for a ring: the colour peaks midway between start and end, fading to transparent
        /// at either edge when requested.
        /// </summary>
        public ColorBlend GetColorBlendDoughnut(System.Drawing.Color color, float startPosition, float endPosition, bool blendStart, bool blendEnd)
        {
            endPosition = MathUtils.Clamp(endPosition, startPosition + 0.001f, 1f);
            startPosition = MathUtils.Clamp(startPosition, 0f, endPosition - 0.001f);
            List<System.Drawing.Color> colors = new List<System.Drawing.Color>();
            List<float> positions = new List<float>();

            // Pad in from outside the range as long as we aren't right against the start
            colors.Add(blendStart ? System.Drawing.Color.Transparent : color);
            positions.Add(0);
            if (startPosition > 0.002f)
            {
                colors.Add(blendStart ? System.Drawing.Color.Transparent : color);
                positions.Add(startPosition - 0.001f);
            }

            // Full color in the middle of the doughnut
            positions.Add((startPosition + endPosition) / 2);
            colors.Add(color);

            // Pad on the outside on the outer radian side
            if (endPosition < 0.998f)
            {
                colors.Add(blendEnd ? System.Drawing.Color.Transparent : color);
                positions.Add(endPosition + 0.001f);
            }

            // Pad on the outside on the after the outer radian side
            colors.Add(blendEnd ? System.Drawing.Color.Transparent : color);
            positions.Add(1f);

            return new ColorBlend { Colors = colors.ToArray(), Positions = positions.ToArray() };
        }


        public void SetTiming(int timerStartTick, int timerEndTick)
        {
            // A negative end tick keeps the current duration and moves it to the new start.
            if (timerEndTick < 0)  // increase duration but keep start
            {
                int newDuration = ExpectedTicks;
                this.StartTick = timerStartTick;
                _expectedTicks = timerStartTick + newDuration;
            }
            else
            {
                this.StartTick = timerStartTick;
                _expectedTicks = timerEndTick;
            }
        }  // SetTiming()

        public void ClearPalette()
        {
            palette.Clear();
        }

        public void AddPaletteEntry(System.Drawing.Color newStartColor, System.Drawing.Color newEndColor, bool active)
        {
            palette.AddEntry(ToSKColor(newStartColor), ToSKColor(newEndColor), active);
        }

        public System.Drawing.Color GetColor(int colorIdx)
        {
            return RenderBitmap.ToColor(palette.GetColor(colorIdx, this.TimeRatio));
        }

        public PreMultColor GetPreMultColor(int colorIdx)
        {
            return new PreMultColor(palette.GetColor(colorIdx, this.TimeRatio));
        }

        public HSVValue GetHSV(int colorIdx)
        {
            return HSV.Color2HSV(GetColor(colorIdx));
        }

        public PreMultColor GetTransparentColor(int colorIdx, double alpha01)
        {
            return GetTransparentColor(GetColor(colorIdx), alpha01);
        }

        public PreMultColor GetTransparentColor(System.Drawing.Color color, double alpha01)
        {
            return new PreMultColor(ToSKColor(color), alpha01);
        }

        public System.Drawing.Color GetMultiColorBlend(double n, bool circular)
        {
            int colorCount = ColorCount;
            // With zero or one active colour, no blending is done and colour 0 is returned.
            if (colorCount <= 1)
            {
                return GetColor(0);
            }

            // Now, there's one more issue.  If they want, say, five colors,
            // we don't want to calculate n to 0, 0.2, 0.4, 0.6, 0.8 and 1, 
            // since we're wrapping around when not "circular."  Instead, we want
            // to just do 0, 0.25, 0.5, 0.75, and 0.
            // If "circular" then 0, 0.2, 0.4, 0.6, 0.8 and 1.
            if (n >= 1)
                n = 0.99999;
            if (n < 0)
                n = 0;

            // Our bearing shows where we are (colorwise) on the color wheel.
            double bearing = (circular) ? n * colorCount : n * (colorCount - 1);

            // Figure out which colors we're between and then, of those, how far
            // through are we?
            int floor = (int)bearing;
            System.Drawing.Color c1 = this.GetColor(floor);
            System.Drawing.Color c2 = this.GetColor((floor + 1) % colorCount);
            double n2 = bearing - floor;

            return ColorUtils.Get2ColorBlend(c1, c2, n2);
        }

        public void SetColorBlend(int x, int y, double n, bool circular)
        {
            SetColor(x, y, new PreMultColor(ToSKColor(GetMultiColorBlend(n, circular))));
        }

        public void SetHSV(int x, int y, HSVValue hsv)
        {
            SetColor(x, y, new PreMultColor(hsv.ToColor()));
        }

        /// <summary>
        /// Sets the pixel only when it lies inside the buffer.
        /// </summary>
        public void CheckThenSetColor(int x, int y, PreMultColor color)
        {
            if (x >= 0 && x < Width && y >= 0 && y < Height)
            {
                SetColor(x, y, color);
            }
        }

        public void CheckThenSetHSV(int x, int y, HSVValue hsv)
        {
            CheckThenSetColor(x, y, new PreMultColor(hsv.ToColor()));
        }

        public void DrawHorizontlLine(int y, HSVValue hsv)
        {
            DrawHorizontlLine(y, new PreMultColor(hsv.ToColor()));
        }

        /// <summary>
        /// Sets the whole row y.
        /// </summary>
        public void DrawHorizontlLine(int y, PreMultColor color)
        {
            for (int x = 0; x < Width; x++)
            {
                SetColor(x, y, color);
            }
        }

        public void DrawVerticalLine(int x, HSVValue hsv)
        {
            DrawVerticalLine(x, new PreMultColor(hsv.ToColor()));
        }

        /// <summary>
        /// Sets the whole column x.
        /// </summary>
        public void DrawVerticalLine(int x, PreMultColor color)
        {
            for (int y = 0; y < Height; y++)
            {
                SetColor(x, y, color);
            }
        }

        /// <summary>
        /// Copies the bitmap's pixels in, its top row at the buffer's top row.
        /// </summary>
        public void LoadBitmap(System.Drawing.Bitmap b)
        {
            LoadBitmapOffset(b, 0, 0);
        }

        /// <summary>
        /// As LoadBitmap, with the bitmap moved dx pixels right and dy rows down; pixels that fall
        /// outside the buffer are dropped.
        /// </summary>
        public void LoadBitmapOffset(System.Drawing.Bitmap b, int dx, int dy)
        {
            for (int by = 0; by < b.Height; by++)
            {
                for (int bx = 0; bx < b.Width; bx++)
                {
                    var color = b.GetPixel(bx, by);
                    // Bitmap rows run top-down and buffer rows bottom-up.
                    CheckThenSetColor(bx + dx, Height - 1 - by - dy, PreMultColor.FromStdColor(color.A, color.R, color.G, color.B));
                }
            }
        }

        public void LoadBitmapCenter(System.Drawing.Bitmap b)
        {
            LoadBitmapOffset(b, (Width - b.Width) / 2, (Height - b.Height) / 2);
        }

        public double RandomRange(double bound1, double bound2)
        {
            double max, min;
            // Arguments may come in either order; the result is always between the smaller and the
            // larger.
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

        public HSVValue GetRandomHue()
        {
            return new HSVValue
            {
                Hue = ThreadSafeRandom.NextDouble(),
                Saturation = 1f,
                Value = 1f
            };
        }

        public HSVValue GetColorInRange(HSVValue hsv1, HSVValue hsv2)
        {
            return new HSVValue
            {
                Hue = RandomRange(hsv1.Hue, hsv2.Hue),
                Saturation = RandomRange(hsv1.Saturation, hsv2.Saturation),
                Value = 1f
            };
        }


        #region PaletteUtilities
        /// <summary>
        ///     Convert effect color palette to palette string.
        /// </summary>
        /// <returns>Effect color palette for exporting.</returns>
        public string Palette2String()
        {
            return palette.Palette2String();
        }


        /// <summary>
        ///     Convert palette string back into palette.
        /// </summary>
        /// <param name="paletteString">String to convert into palette.</param>
        public void String2Palette(string paletteString)
        {
            palette.String2Palette(paletteString);
        }


        /// <summary>
        ///     Returns entry's color data.
        /// </summary>
        /// <param name="idx">Index of the color.</param>
        /// <param name="startColor">Start color of the pair.</param>
        /// <param name="endColor">End color of the pair.</param>
        /// <param name="active">Whether or not the color is flagged active.</param>
        /// <returns>True if color data retrieve, false if color index is invalid.</returns>
        public bool GetPaletteEntry(int idx, out System.Drawing.Color startColor, out System.Drawing.Color endColor, out bool active)
        {
            var found = palette.GetEntry(idx, out var start, out var end, out active);
            startColor = RenderBitmap.ToColor(start);
            endColor = RenderBitmap.ToColor(end);
            return found;
        }

        private static SKColor ToSKColor(System.Drawing.Color color) => new(color.R, color.G, color.B, color.A);
        #endregion
    }
}
