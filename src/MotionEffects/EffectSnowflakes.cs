/*
 * Renders falling snow into a pixel buffer and stacks landed flakes into piles along the bottom
 * edge. Each Render call reads the animated parameters for the current time, tops up the
 * persistent flake list to a count scaled by pixel count, moves and draws every flake, then draws
 * the piles kept in depthList. Flakes that land or fall off the bottom are either respawned above
 * the top or retired after the loop. Flake list, pile depths and buffer persist between calls
 * until ResetStateInner clears them. Row 0 is the bottom.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects
{

    [Obfuscation(Exclude = true)]
    internal sealed class EffectSnowflakes : EffectBaseRALLEREX
    {
        /// <summary>
        /// Maps to the largest pile height as a share of buffer height, 0 meaning no piles.
        /// </summary>
        private readonly ParmStartStop accumulation = new("Accumulation", 0, 100, "Shallow", "Deep");
        /// <summary>
        /// Drives the fall angle, at pi/20 radians per step; 0 falls straight down.
        /// </summary>
        private readonly ParmStartStop direction = new("Direction", -8, 8, "Left", "Right");

        /// <summary>
        /// Survives between renders, so flakes keep their positions; it only grows here and shrinks
        /// through cleanupList.
        /// </summary>
        private readonly IList<SnowflakeClass> flakeList = [];

        private readonly ParmStartStop snowflakeCount = new("Snowflake Count", 0, 20, "Few", "Many");
        /// <summary>
        /// The top value 5 means each new flake picks a random shape from 0 to 4.
        /// </summary>
        private readonly ParmStartStop snowflakeType = new("Snowflake Type", 0, 5, "Small", "Big | Random");
        private readonly ParmStartStop speed = new("Speed", 0, 50, "Slow", "Fast");

        /// <summary>
        /// Pile height per column, indexed by x and counted up from row 0.
        /// </summary>
        private int[] depthList;
        private RenderRgbArray buffer;
        /// <summary>
        /// True only until the first Render after a reset, so that render scatters flakes over the
        /// whole height instead of starting them all above the top.
        /// </summary>
        private bool isReset = true;

        public override bool TakeBrightestFrame => true;

        protected override IParm[] GetParmsStorage()
        {
            // Holds the same parameters, in the same order, as GetParmsUI.
            return [snowflakeCount, snowflakeType, direction, speed, accumulation];
        }

        public override void ReleaseResources()
        {}

        [Obfuscation(Exclude = false)]
        public override IRenderResult Render(IRenderParms renderParms, CancellationToken token)
        {
            int height = renderParms.Height;
            int width = renderParms.Width;


            int count = snowflakeCount.GetValue(renderParms.Time);
            int flakeSetting = snowflakeType.GetValue(renderParms.Time);
            int dir = direction.GetValue(renderParms.Time);
            // With elapsed time equal to EffectConstants.TimerMilliseconds the speed is used as
            // set; twice that elapsed time doubles the step, so motion stays steady when frames
            // are skipped.
            int slice = GetMillisecondsSinceLastRender(renderParms.Time);
            
            // scale the speed by the time elapsed since the last render
            int scaledSpeed = speed.GetValue(renderParms.Time) * slice / EffectConstants.TimerMilliseconds;
            // With height 50, accumulation 40 and a maximum of 100, piles may reach 20 rows.
            int maxDepth = height * accumulation.GetValue(renderParms.Time) / accumulation.Maximum;
            // Reallocated only when the width changes, which also drops the old piles.
            if (depthList == null || depthList.Length != width)
            {
                depthList = new int[width];
            }

            int numPixels = renderParms.NumPixels;
            // Small buffers cap the count at the pixel count; larger ones scale it, so 5 at 1200
            // pixels gives 10 flakes.
            int numFlakes = numPixels < 600 ? System.Math.Min(numPixels, count) : count * numPixels / 600;

            // add the new flakes
            int sign = 1;
            for (int ctr = flakeList.Count; ctr < numFlakes; ctr++)
            {
                // Only setting 5 randomizes; any lower setting is used as the shape for every
                // flake.
                int type = flakeSetting >= 5 ? renderParms.ThreadSafeRandom.Next(5) : flakeSetting;

                int newX = renderParms.ThreadSafeRandom.Next(renderParms.Width);
                // Later flakes start between height and height plus a quarter of it, above the
                // visible top, and drift in.
                int newY = isReset
                    ? renderParms.ThreadSafeRandom.Next(renderParms.Height)
                    : height + renderParms.ThreadSafeRandom.Next(height / 4);

                flakeList.Add(new SnowflakeClass(newX, newY, type, flakeSetting, sign));
                // The sign restarts at 1 on every render.
                sign *= -1;  // every other flake will swing the other way for added randomization
            }

            isReset = false;

            // Takes the field by ref so it can be replaced, and gives the frame a cleared buffer
            // to draw into.
            RenderRgbArray.CheckAndClear(renderParms, ref buffer);

            double angle = System.Math.PI * dir / 20.0;
            // Flakes to retire are collected here, because removing from flakeList inside the
            // foreach would break the enumeration.
            IList<SnowflakeClass> cleanupList = [];
            foreach (SnowflakeClass flake in flakeList)
            {
                // update position and get new index
                flake.UpdatePosition(scaledSpeed, angle, width);
                int x = flake.X;
                int y = flake.Y;

                // a flake that reached the pile is added to the lowest nearby column
                if (x < depthList.Length && y < depthList[x])
                {
                    // Spreads snow over up to five columns; at x 0 the window is 0 to 2. Only a
                    // strictly lower column replaces x, so ties stay where the flake landed.
                    int begX = System.Math.Max(0, x - 2);
                    int endX = System.Math.Min(width - 1, x + 2);

                    int lowIndex = x;
                    for (int i = begX; i <= endX; i++) 
                        if (depthList[i] < depthList[lowIndex]) lowIndex = i;
                    
                    if (depthList[lowIndex] < maxDepth) 
                        depthList[lowIndex]++;

                    // A flake made under an older shape setting, or one beyond the current target
                    // count, is retired instead of respawned, so lowering the count or changing
                    // the shape takes effect as flakes land.
                    if (flake.FlakeTypeSetting == flakeSetting && flakeList.Count <= numFlakes)
                        flake.SetPosition(renderParms.ThreadSafeRandom.Next(width), height + renderParms.ThreadSafeRandom.Next(height / 4));
                    else
                        cleanupList.Add(flake);
                }
                else if (y < 0)
                {
                    if (flake.FlakeTypeSetting == flakeSetting && flakeList.Count <= numFlakes)
                        flake.SetPosition(renderParms.ThreadSafeRandom.Next(width), height + renderParms.ThreadSafeRandom.Next(height / 4));
                    else
                        cleanupList.Add(flake);
                }
                // Drawn even when just respawned or marked for cleanup, at its new or final
                // position.
                DrawFlake(renderParms, flake);
            }

            var depthColor = renderParms.GetColor(0);

            // and draw the resulting piles on the bottom
            for (int i = 0; i < width; i++)
            {
                // Lowering accumulation trims existing piles to the new maximum on the next frame.
                depthList[i] = System.Math.Min(depthList[i], maxDepth);
                for (int j = 0; j < depthList[i]; j++)
                    buffer.SetColor(i, j, depthColor);
            }

            // and clean up the rendered flakes

            foreach (SnowflakeClass flake in cleanupList)
            {
                flakeList.Remove(flake);
            }

            return buffer;
        }

        public override void  ResetParms()
        {
            // Default values for a newly added effect.
            snowflakeCount.SetLockedValue(5);
            snowflakeType.SetLockedValue(0);
            direction.SetLockedValue(0);
            speed.SetLockedValue(12);
            accumulation.SetLockedValue(0);
        }

        public override void SetThumbnailParms()
        {
            // Applies the base thumbnail settings first, then overrides speed and shape.
            base.SetThumbnailParms();
            speed.SetLockedValue(25);
            snowflakeType.SetLockedValue(1);
        }

        protected override void ResetStateInner()
        {
            // The pile array is kept and only zeroed, and the next Render refills the flakes over
            // the whole height.
            isReset = true;
            flakeList.Clear();
            if (depthList != null)
            {
                System.Array.Clear(depthList, 0, depthList.Length);
            }
        }

        public override object[] GetParmsUI()
        {
            return
            [
                snowflakeCount, snowflakeType, direction, speed, accumulation
            ];
        }

        /// <summary>
        /// Color 1 marks the centre and color 0 the arms. Shapes reach up to two pixels from the
        /// centre, so near an edge some pixels fall outside the buffer.
        /// </summary>
        [Obfuscation(Exclude = false)]
        private void DrawFlake(IRenderParms renderParms, SnowflakeClass flake)
        {
            var color = renderParms.GetColor(0);
            var color2 = renderParms.GetColor(1);
            switch (flake.FlakeType)
            {
                case 0: // single pixel
                    buffer.SetColor(flake.X, flake.Y, color);
                    break;

                case 1: // small plus
                    buffer.SetColor(flake.X, flake.Y, color2);
                    buffer.SetColor(flake.X - 1, flake.Y, color);
                    buffer.SetColor(flake.X + 1, flake.Y, color);
                    buffer.SetColor(flake.X, flake.Y - 1, color);
                    buffer.SetColor(flake.X, flake.Y + 1, color);
                    break;

                case 2: // horizontal or vertical bar
                    buffer.SetColor(flake.X, flake.Y, color2);
                    // Picked again every frame, so this shape can switch between horizontal and
                    // vertical as it falls.
                    if (renderParms.ThreadSafeRandom.Next(2) == 0)
                    {
                        buffer.SetColor(flake.X - 1, flake.Y, color);
                        buffer.SetColor(flake.X + 1, flake.Y, color);
                    }
                    else
                    {
                        buffer.SetColor(flake.X, flake.Y - 1, color);
                        buffer.SetColor(flake.X, flake.Y + 1, color);
                    }

                    break;

                case 3: // large plus
                    buffer.SetColor(flake.X, flake.Y, color2);
                    for (int i = 1; i <= 2; i++)
                    {
                        buffer.SetColor(flake.X - i, flake.Y, color);
                        buffer.SetColor(flake.X + i, flake.Y, color);
                        buffer.SetColor(flake.X, flake.Y - i, color);
                        buffer.SetColor(flake.X, flake.Y + i, color);
                    }

                    break;

                case 4: // plus with outer points
                    buffer.SetColor(flake.X, flake.Y, color2);

                    buffer.SetColor(flake.X - 1, flake.Y, color);
                    buffer.SetColor(flake.X + 1, flake.Y, color);
                    buffer.SetColor(flake.X, flake.Y - 1, color);
                    buffer.SetColor(flake.X, flake.Y + 1, color);

                    buffer.SetColor(flake.X - 1, flake.Y + 2, color);
                    buffer.SetColor(flake.X + 1, flake.Y + 2, color);
                    buffer.SetColor(flake.X - 1, flake.Y - 2, color);
                    buffer.SetColor(flake.X + 1, flake.Y - 2, color);
                    buffer.SetColor(flake.X + 2, flake.Y - 1, color);
                    buffer.SetColor(flake.X + 2, flake.Y + 1, color);
                    buffer.SetColor(flake.X - 2, flake.Y - 1, color);
                    buffer.SetColor(flake.X - 2, flake.Y + 1, color);
                    break;
            }
        }

        /// <summary>
        /// Keeps the position as doubles so slow steps below one pixel add up; X and Y round them
        /// for drawing.
        /// </summary>
        [Obfuscation(Exclude = false)]
        private class SnowflakeClass
        {
            private readonly double deltaAngle;
            private double positionX;
            private double positionY;

            public SnowflakeClass(int newX, int newY, int newType, int flakeSetting, int sign)
            {
                SetPosition(newX,newY);
                FlakeType = newType;
                FlakeTypeSetting = flakeSetting;
                // set the angle deviation to something small
                deltaAngle = sign * .2;
            }

            public int FlakeType { get; }
            /// <summary>
            /// The shape setting in force when the flake was made; Render compares it with the
            /// current setting.
            /// </summary>
            public int FlakeTypeSetting { get; }

            public int X => System.Convert.ToInt32(positionX);

            public int Y => System.Convert.ToInt32(positionY);

            public void SetPosition(int newX, int newY)
            {
                positionX = newX;
                positionY = newY;
            }

            public void UpdatePosition(double speed, double angle, int bufferWi)
            {
                // The lean fades as speed nears 50. At speed 20 and angle 0 it is 0.2 times 30
                // over 50, or 0.12 radians.
                double adjAngle = angle + deltaAngle * (50.0 - speed) / 50.0;
                // At speed 20 and 0.12 radians this moves about 0.24 across and 1.99 down per
                // frame; the +1 on the cosine keeps the fall positive at any angle up to 180
                // degrees.
                positionX += speed / 20.0 * 2.0 * System.Math.Sin(adjAngle);
                positionY -= speed / 20.0 * (System.Math.Cos(adjAngle) + 1.0);
                // check for wraparound; a position that would round to column bufferWi wraps to 0
                while (positionX < 0.0) positionX += bufferWi;
                while (positionX >= bufferWi - 0.5) positionX -= bufferWi;
            }
        }
    }
}
