/*
 * Accumulates rendered RGBW colors for a Width by Height grid over time, keeping one lazily
 * allocated byte buffer per time slice. TotalCentiseconds sizes the slice array, and until it is
 * set every write is dropped. RenderPixelElement walks the slices covered by a start and end time,
 * interpolates a color for each, optionally flickers it through the point's TailEffect, and stores
 * it with SaveSmoothPixelImpl. That method combines the color with whatever earlier elements left
 * in the pixel, according to the transparency mode. GetColor reads results back, and
 * ClearTheTimeSlices drops all buffers while keeping the slice count.
 */
using System;

namespace ZenriVel.Sequence.SuperStar
{
    // ReSharper disable once HollowTypeName Not sure what else you'd call it
    public class TimeSliceMaster
    {
        /// <summary>
        /// Bytes per node in a slice buffer, stored in red, green, blue, white order as read by
        /// TimeSlice.GetColor and used by the dimming code.
        /// </summary>
        private const int NumberOfBytes = 4;
        /// <summary>
        /// Transparency modes understood by TimeSlice.SaveSmoothPixelImpl; any other byte value
        /// leaves the pixel unchanged.
        /// </summary>
        private const byte TransparencyAdditive = 0;
        private const byte TransparencyDimming = 1;
        private const byte TransparencyMixed = 2;

        /// <summary>
        /// Only stores dimensions; no slices exist until TotalCentiseconds, and with it SliceCount,
        /// is set. TimeSliceSize is width * height * 4, so a 16 by 10 grid gives 640.
        /// </summary>
        public TimeSliceMaster(int slicesPerSecond, int width, int height, int channelsPerNode)
        {
            SlicesPerSecond = slicesPerSecond;
            ChannelsPerNode = channelsPerNode;
            Width = width;
            Height = height;
            TimeSliceSize = width * height * NumberOfBytes;
        }

        /// <summary>
        /// Converts between centiseconds and slice indices throughout; a value of zero makes the
        /// TotalCentiseconds getter and the index conversions divide by zero.
        /// </summary>
        public int SlicesPerSecond { get; }
        public int Width { get; }
        public int Height { get; }
        public int TimeSliceSize { get; }

        /// <summary>
        /// The setter allocates a fresh array of null slices, discarding any rendered data even
        /// when the count is unchanged.
        /// </summary>
        public int SliceCount
        {
            get => slices.Length;
            private set => slices = new TimeSlice[value];
        }

        public int ChannelsPerNode { get; }

        /// <summary>
        /// Gets or sets the total centiseconds. Settings this rounds up to the next slice.
        /// </summary>
        /// <value>
        /// The total centiseconds.
        /// </value>
        public int TotalCentiseconds
        {
            // Both directions use integer arithmetic, so the value read back can differ from the
            // value set. With 20 slices per second, setting 1234 gives (24680 + 99) / 100 = 247
            // slices, which reads back as 247 * 100 / 20 = 1235.
            get => SliceCount * 100 / SlicesPerSecond;
            set => SliceCount = (value * SlicesPerSecond + 99) / 100;
        }

        /// <summary>
        /// Starts empty so SliceCount and the range checks work before TotalCentiseconds is set.
        /// Entries stay null until a slice is first written.
        /// </summary>
        private TimeSlice[] slices = Array.Empty<TimeSlice>();

        /// <summary>
        /// Renders the pixel element.
        /// </summary>
        /// <param name="random">The random.</param>
        /// <param name="tailEffect">The tail effect.</param>
        /// <param name="shimmerSpeed">The shimmer speed.</param>
        /// <param name="twinkleSpeed">The twinkle speed.</param>
        /// <param name="transparency">The transparency.</param>
        /// <param name="isImageOrText">if set to <c>true</c> [is image or text].</param>
        /// <param name="startColor">Color of the start.</param>
        /// <param name="endColor">Color of the end.</param>
        /// <param name="startCSec">The start cs.</param>
        /// <param name="endCSec">The end cs.</param>
        /// <param name="point">The point.</param>
        public void RenderPixelElement(
            Random random,
            TailEffectStyle tailEffect,
            int shimmerSpeed,
            int twinkleSpeed,
            byte transparency,
            bool isImageOrText,
            RGBWColorType startColor,
            RGBWColorType endColor,
            int startCSec,
            int endCSec,
            MorphPoint point)
        {
            // Used as it stands only for image or text elements. For any other element, the loop
            // below overwrites every byte with the per-channel maximum of the start and end
            // colors: start (200, 0, 50, 0) and end (100, 80, 50, 0) give (200, 80, 50, 0). The
            // array serves as the reference brightness for the dimming blend.
            var maxColor = new byte[] { 100, 100, 100, 0 }; // For image and text purposes only
            int cSecDur = endCSec - startCSec; // Centisecond duration
            int currentCSec = startCSec;
            // Rounds the start up to the first slice beginning at or after startCSec, then snaps
            // currentCSec to that slice's start time. With 20 slices per second and startCSec 12,
            // the index is (240 + 99) / 100 = 3 and currentCSec is 300 / 20 = 15.
            int timeSlicesIndex = (currentCSec * SlicesPerSecond + 99) / 100;
            currentCSec = timeSlicesIndex * 100 / SlicesPerSecond;
            // Three-channel nodes have no white, so white is zeroed in both end colors before
            // interpolation and before maxColor is derived from them.
            if (ChannelsPerNode == 3)
            {
                startColor = startColor.WithWhite(0);
                endColor = endColor.WithWhite(0);
            }
            // Called without isSmoothEffect, so the full-length tables are used. The result is
            // null when the style is neither shimmer nor twinkle, which skips the tail step.
            TailParms? tailParms = TailParms.GetParms(tailEffect, shimmerSpeed, twinkleSpeed);
            // Each pass handles one slice whose start time lies before endCSec. Continuing the
            // example with endCSec 30, slices 3, 4 and 5, starting at 15, 20 and 25 cs, are drawn.
            // If the first snapped time is already at or past endCSec, nothing is drawn.
            while (currentCSec < endCSec)
            {
                // The interpolation position is the time elapsed since startCSec, measured at the
                // slice start, out of the whole cSecDur.
                RGBWColorType color = startColor.InterpolateWith(endColor, currentCSec - startCSec, cSecDur);
                for (int i = 0; i < NumberOfBytes; ++i)
                {
                    if (!isImageOrText)
                    {
                        maxColor[i] = startColor.Bytes[i];
                        if (maxColor[i] < endColor.Bytes[i])
                        {
                            maxColor[i] = endColor.Bytes[i];
                        }
                    }
                }
                // The tail state lives on the point, so its flicker carries on across slices and
                // across later calls for the same point. InitTail runs only while the point has no
                // tail, and the second check does not assume that it set one.
                if (tailParms is not null)
                {
                    if (point.TailEffect is null)
                    {
                        point.InitTail(random, tailParms);
                    }
                    if (point.TailEffect is not null)
                    {
                        color = point.TailEffect.DoShimmerAndTwinkle(color, tailParms, random);
                    }
                }
                // Zero colors, slice indices past the array and off-grid coordinates are all
                // filtered in the private overload, so slices past the end of the timeline are
                // skipped without error.
                SaveSmoothPixelImpl(timeSlicesIndex, point.X, point.Y, color, maxColor, transparency);
                ++timeSlicesIndex;
                // Recomputed from the index instead of adding a fixed step, so rounding does not
                // accumulate. With 30 slices per second, successive slices start at 0, 3, 6, 10
                // and 13 cs.
                currentCSec = timeSlicesIndex * 100 / SlicesPerSecond;
            }
        }

        /// <summary>
        /// One frame of output: a flat byte array holding NumberOfBytes bytes per node, addressed
        /// by the node index from GetIndex.
        /// </summary>
        private class TimeSlice
        {
            /// <summary>
            /// NodeCount bounds both reads and writes. GetOrCreateTimeSlice passes TimeSliceSize
            /// here.
            /// </summary>
            public TimeSlice(int nodeCount)
            {
                NodeCount = nodeCount;
                bytes = new byte[nodeCount * NumberOfBytes];
            }

            public int NodeCount { get; }

            /// <summary>
            /// Returns Empty instead of throwing for an index outside the slice.
            /// </summary>
            public RGBWColorType GetColor(int nodeIndex)
            {
                if (nodeIndex < 0 || nodeIndex >= NodeCount)
                {
                    return RGBWColorType.Empty;
                }
                int bytesIndex = nodeIndex * NumberOfBytes;
                return new RGBWColorType(bytes[bytesIndex], bytes[bytesIndex + 1], bytes[bytesIndex + 2], bytes[bytesIndex + 3]);
            }

            /// <summary>
            /// Merges color into the stored node according to transparency. Additive keeps the
            /// brighter value of each channel, mixed overwrites all four bytes, and dimming scales
            /// the old value. An unknown mode or an out-of-range node leaves the buffer untouched.
            /// </summary>
            public void SaveSmoothPixelImpl(int nodeIndex, RGBWColorType color, RGBWColorType maxColor, byte transparency)
            {
                if (nodeIndex < 0 || nodeIndex >= NodeCount)
                {
                    return;
                }
                int bytesIndex = nodeIndex * NumberOfBytes;
                switch (transparency)
                {
                    default:
                        return;
                    // Per-channel maximum: stored (120, 0, 40, 0) merged with new (60, 90, 40, 0)
                    // becomes (120, 90, 40, 0).
                    case TransparencyAdditive:
                        for (int i = 0; i < NumberOfBytes; ++i)
                        {
                            if (color.Bytes[i] > bytes[bytesIndex + i])
                            {
                                bytes[bytesIndex + i] = color.Bytes[i];
                            }
                        }
                        return;
                    // Mixed mode replaces the node outright, including channels where the new
                    // color is zero.
                    case TransparencyMixed:
                        for (int i = 0; i < NumberOfBytes; ++i)
                        {
                            bytes[bytesIndex + i] = color.Bytes[i];
                        }
                        return;
                    // Every channel uses the same rule. The new value is the incoming channel plus
                    // the old stored byte times (max - color) / max, evaluated for each channel
                    // whose maxColor is nonzero, with the smallest result kept and the channel's
                    // own ratio tried first. The old value therefore shows through only as much as
                    // the brightest-relative channel of the new color allows. A channel reads only
                    // its own stored byte, so writing red before green is computed does not change
                    // green.
                    case TransparencyDimming:
                        {
                            // Stays 0 when all four maxColor channels are zero, so the stored red
                            // is cleared in that case.
                            int newRedValue = 0;
                            if (maxColor.Red > 0)
                            {
                                // Worked case: maxColor red 100, incoming red 50, stored red 200
                                // gives 50 + 200 * 50 / 100 = 150. Multiplication happens before
                                // division, so each term is truncated only once.
                                newRedValue = color.Red + bytes[bytesIndex] * (maxColor.Red - color.Red) / maxColor.Red;
                                if (maxColor.Green > 0)
                                {
                                    int newValue = color.Red + bytes[bytesIndex] * (maxColor.Green - color.Green) / maxColor.Green;
                                    if (newRedValue > newValue)
                                    {
                                        newRedValue = newValue;
                                    }
                                }
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.Red + bytes[bytesIndex] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newRedValue > newValue)
                                    {
                                        newRedValue = newValue;
                                    }
                                }
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Red + bytes[bytesIndex] * (maxColor.White - color.White) / maxColor.White;
                                    if (newRedValue > newValue)
                                    {
                                        newRedValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Green > 0)
                            {
                                newRedValue = color.Red + bytes[bytesIndex] * (maxColor.Green - color.Green) / maxColor.Green;
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.Red + bytes[bytesIndex] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newRedValue > newValue)
                                    {
                                        newRedValue = newValue;
                                    }
                                }
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Red + bytes[bytesIndex] * (maxColor.White - color.White) / maxColor.White;
                                    if (newRedValue > newValue)
                                    {
                                        newRedValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Blue > 0)
                            {
                                newRedValue = color.Red + bytes[bytesIndex] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Red + bytes[bytesIndex] * (maxColor.White - color.White) / maxColor.White;
                                    if (newRedValue > newValue)
                                    {
                                        newRedValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.White > 0)
                            {
                                newRedValue = color.Red + bytes[bytesIndex] * (maxColor.White - color.White) / maxColor.White;
                            }
                            bytes[bytesIndex] = (byte)newRedValue;

                            // Same rule as red, scaling the stored green byte and adding the
                            // incoming green.
                            int newGreenValue = 0;
                            if (maxColor.Green > 0)
                            {
                                newGreenValue = color.Green + bytes[bytesIndex + 1] * (maxColor.Green - color.Green) / maxColor.Green;
                                if (maxColor.Red > 0)
                                {
                                    int newValue = color.Green + bytes[bytesIndex + 1] * (maxColor.Red - color.Red) / maxColor.Red;
                                    if (newGreenValue > newValue)
                                    {
                                        newGreenValue = newValue;
                                    }
                                }
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.Green + bytes[bytesIndex + 1] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newGreenValue > newValue)
                                    {
                                        newGreenValue = newValue;
                                    }
                                }
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Green + bytes[bytesIndex + 1] * (maxColor.White - color.White) / maxColor.White;
                                    if (newGreenValue > newValue)
                                    {
                                        newGreenValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Red > 0)
                            {
                                newGreenValue = color.Green + bytes[bytesIndex + 1] * (maxColor.Red - color.Red) / maxColor.Red;
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.Green + bytes[bytesIndex + 1] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newGreenValue > newValue)
                                    {
                                        newGreenValue = newValue;
                                    }
                                }
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Green + bytes[bytesIndex + 1] * (maxColor.White - color.White) / maxColor.White;
                                    if (newGreenValue > newValue)
                                    {
                                        newGreenValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Blue > 0)
                            {
                                newGreenValue = color.Green + bytes[bytesIndex + 1] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Green + bytes[bytesIndex + 1] * (maxColor.White - color.White) / maxColor.White;
                                    if (newGreenValue > newValue)
                                    {
                                        newGreenValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.White > 0)
                            {
                                newGreenValue = color.Green + bytes[bytesIndex + 1] * (maxColor.White - color.White) / maxColor.White;
                            }
                            bytes[bytesIndex + 1] = (byte)newGreenValue;

                            // Same rule again for blue, with the stored blue byte.
                            int newBlueValue = 0;
                            if (maxColor.Blue > 0)
                            {
                                newBlueValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                if (maxColor.Red > 0)
                                {
                                    int newValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.Red - color.Red) / maxColor.Red;
                                    if (newBlueValue > newValue)
                                    {
                                        newBlueValue = newValue;
                                    }
                                }
                                if (maxColor.Green > 0)
                                {
                                    int newValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.Green - color.Green) / maxColor.Green;
                                    if (newBlueValue > newValue)
                                    {
                                        newBlueValue = newValue;
                                    }
                                }
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.White - color.White) / maxColor.White;
                                    if (newBlueValue > newValue)
                                    {
                                        newBlueValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Red > 0)
                            {
                                newBlueValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.Red - color.Red) / maxColor.Red;
                                if (maxColor.Green > 0)
                                {
                                    int newValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.Green - color.Green) / maxColor.Green;
                                    if (newBlueValue > newValue)
                                    {
                                        newBlueValue = newValue;
                                    }
                                }
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.White - color.White) / maxColor.White;
                                    if (newBlueValue > newValue)
                                    {
                                        newBlueValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Green > 0)
                            {
                                newBlueValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.Green - color.Green) / maxColor.Green;
                                if (maxColor.White > 0)
                                {
                                    int newValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.White - color.White) / maxColor.White;
                                    if (newBlueValue > newValue)
                                    {
                                        newBlueValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.White > 0)
                            {
                                newBlueValue = color.Blue + bytes[bytesIndex + 2] * (maxColor.White - color.White) / maxColor.White;
                            }
                            bytes[bytesIndex + 2] = (byte)newBlueValue;

                            // Same rule for white. With a three-channel node, white was zeroed
                            // upstream, so maxColor.White is zero and white never contributes a
                            // ratio.
                            int newWhiteValue = 0;
                            if (maxColor.White > 0)
                            {
                                newWhiteValue = color.White + bytes[bytesIndex + 3] * (maxColor.White - color.White) / maxColor.White;
                                if (maxColor.Red > 0)
                                {
                                    int newValue = color.White + bytes[bytesIndex + 3] * (maxColor.Red - color.Red) / maxColor.Red;
                                    if (newWhiteValue > newValue)
                                    {
                                        newWhiteValue = newValue;
                                    }
                                }
                                if (maxColor.Green > 0)
                                {
                                    int newValue = color.White + bytes[bytesIndex + 3] * (maxColor.Green - color.Green) / maxColor.Green;
                                    if (newWhiteValue > newValue)
                                    {
                                        newWhiteValue = newValue;
                                    }
                                }
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.White + bytes[bytesIndex + 3] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newWhiteValue > newValue)
                                    {
                                        newWhiteValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Red > 0)
                            {
                                newWhiteValue = color.White + bytes[bytesIndex + 3] * (maxColor.Red - color.Red) / maxColor.Red;
                                if (maxColor.Green > 0)
                                {
                                    int newValue = color.White + bytes[bytesIndex + 3] * (maxColor.Green - color.Green) / maxColor.Green;
                                    if (newWhiteValue > newValue)
                                    {
                                        newWhiteValue = newValue;
                                    }
                                }
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.White + bytes[bytesIndex + 3] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newWhiteValue > newValue)
                                    {
                                        newWhiteValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Green > 0)
                            {
                                newWhiteValue = color.White + bytes[bytesIndex + 3] * (maxColor.Green - color.Green) / maxColor.Green;
                                if (maxColor.Blue > 0)
                                {
                                    int newValue = color.White + bytes[bytesIndex + 3] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                                    if (newWhiteValue > newValue)
                                    {
                                        newWhiteValue = newValue;
                                    }
                                }
                            }
                            else if (maxColor.Blue > 0)
                            {
                                newWhiteValue = color.White + bytes[bytesIndex + 3] * (maxColor.Blue - color.Blue) / maxColor.Blue;
                            }
                            bytes[bytesIndex + 3] = (byte)newWhiteValue;
                        }
                        return;
                }
            }

            private readonly byte[] bytes;
        }

        /// <summary>
        /// Returns null for an index outside the slice array. Otherwise the slice is allocated on
        /// first use, so memory is spent only on slices that receive a nonzero color.
        /// </summary>
        private TimeSlice? GetOrCreateTimeSlice(int timeSlicesIndex)
        {
            if (timeSlicesIndex < 0 || timeSlicesIndex >= slices.Length)
            {
                return null;
            }
            slices[timeSlicesIndex] ??= new TimeSlice(TimeSliceSize);
            return slices[timeSlicesIndex];
        }

        /// <summary>
        /// Returns the node index. Does not check input values.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        private int GetIndex(int x, int y)
        {
            // Column-major, so the nodes for one x are consecutive. With Height 10, (3, 4) maps to
            // 34.
            return (x * Height) + y;
        }

        /// <summary>
        /// Clears the time slices.
        /// </summary>
        public void ClearTheTimeSlices()
        {
            // Drops every slice buffer but keeps the array length, so the timeline length survives
            // and later writes reallocate on demand.
            for (int i = 0; i < slices.Length; ++i)
            {
                slices[i] = null!;
            }
        }

        /// <summary>
        /// Out-of-range coordinates or slice index, or a slice never written, read as Empty.
        /// Reading never allocates a slice.
        /// </summary>
        public RGBWColorType GetColor(int timeSlicesIndex, int x, int y)
        {
            TimeSlice? timeSlice = timeSlicesIndex >= 0 && timeSlicesIndex < slices.Length ? slices[timeSlicesIndex] : null;
            if (x < 0 || x >= Width || y < 0 || y >= Height ||
                timeSlice == null)
            {
                return RGBWColorType.Empty;
            }
            int nodeIndex = GetIndex(x, y);
            return timeSlice.GetColor(nodeIndex);
        }

        /// <summary>
        /// Saves the smooth pixel without checking. Uses transparency.
        /// </summary>
        /// <param name="timeSlicesIndex">Index of the time slices.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="color">The color.</param>
        /// <param name="maxColor">The attributes.</param>
        /// <param name="transparency">The transparency.</param>
        /// <returns></returns>
        private void SaveSmoothPixelImpl(int timeSlicesIndex, int x, int y, RGBWColorType color, byte[] maxColor, byte transparency)
        {
            // Returns before any slice is allocated, so a zero color never overwrites or dims
            // stored values in any transparency mode.
            if (color.IsZero)
            {
                return;
            }
            // The slice is fetched before the coordinate check, so a valid slice index with
            // off-grid coordinates still allocates that slice.
            TimeSlice? timeSlice = GetOrCreateTimeSlice(timeSlicesIndex);
            if (x < 0 || x >= Width || y < 0 || y >= Height ||
                timeSlice == null)
            {
                return;
            }
            int nodeIndex = GetIndex(x, y);
            // maxColor is wrapped in an RGBWColorType so the dimming math can read it channel by
            // channel.
            timeSlice.SaveSmoothPixelImpl(nodeIndex, color, new RGBWColorType(maxColor), transparency);
        }
    }
}
