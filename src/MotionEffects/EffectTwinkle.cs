/*
 * Renders a twinkling-lights pattern into an RGB buffer, keeping one state record per pixel across
 * frames so each light moves through its own cycle of waiting, lighting and fading. Render reads
 * the time-varying parameters, throws the per-pixel list away when the pixel count, color count,
 * mode or layout changes, and then hands off to one routine per mode. Each routine refills the
 * list with mode-specific starting states on its first call and then advances those states once
 * per frame. The interval layout lights only every Nth pixel, where N comes from density, while
 * the random layout considers every pixel.
 */
using ZenriVel.DotNetShared;
using System.Threading;

namespace ZenriVel.Sequence.MotionEffects;

//Causes exceptions when obfuscated at runtime
[System.Reflection.Obfuscation(Exclude = true)]
internal sealed class EffectTwinkle : EffectBaseRALLEREX
{
    /// <summary>
    /// Per-pixel memory: ColorIndex is drawn once from the palette, and State is a tick counter
    /// whose meaning depends on the mode (waiting when negative and lit when positive for flash,
    /// pulse and twinkle; a free-running phase for sparkle; a fixed threshold for solid).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false)]
    private class TwinklePixel(int newState, int newColorIndex)
    {
        public int ColorIndex { get; } = newColorIndex;

        public int State { get; set; } = newState;
    }

    public enum TwinkleLayout
    {
        random,
        interval
    }

    public enum TwinkleMode{ twinkle, pulse, flash, solid, sparkle }

    /// <summary>
    /// Density both gates how many pixels light and, in the interval layout, sets the stride
    /// between lit pixels.
    /// </summary>
    private readonly ParmStartStop density = new("Density", 0, 100, "Few", "Many", null, true);

    private readonly ParmEnum<TwinkleLayout> layout = new("Layout");

    private readonly ParmStartStop maxIntensity = new("Max Intensity", 0, 255, "Off", "High", null, true);

    private readonly ParmStartStop minIntensity = new("Min Intensity", 0, 255, "Off", "High", null, true);

    private readonly ParmEnum<TwinkleMode> mode = new("Mode");

    /// <summary>
    /// Holds one entry per pixel in row-major order once a render routine has filled it; emptied
    /// whenever its layout assumptions change so the next routine reseeds it.
    /// </summary>
    private readonly List<TwinklePixel> pixelList = [];

    private readonly ParmStartStop rate = new("Rate", 0, 100, "Slow", "Fast", null, true);
    /// <summary>
    /// Off period used by the interval layout, converted from milliseconds to timer ticks (with a
    /// 25 ms tick this would be 10 ticks).
    /// </summary>
    private readonly int intervalLayoutOffTicks = 250 / EffectConstants.TimerMilliseconds; // time between twinkles in milliseconds / number of milliseconds per tick
    /// <summary>
    /// Starts at -1 so the first Render always sees a change and starts from an empty list.
    /// </summary>
    private int lastColorCount = -1;

    private TwinkleLayout lastLayout;
    private TwinkleMode lastMode;
    private RenderRgbArray? buffer;

    public override int RecommendedThumbnailFrame => 6;

    public override bool TakeBrightestFrame => true;

    /// <summary>
    /// Lists the same six parameters as GetParmsUI, but in a different order.
    /// </summary>
    protected override IParm[] GetParmsStorage() => [rate, density, mode, layout, minIntensity, maxIntensity];

    public override object?[]? GetParmsUI() =>
        [
                density, rate, mode, layout, minIntensity, maxIntensity
        ];

    public override void ReleaseResources()
    {
    }

    [System.Reflection.Obfuscation(Exclude = false)]
    public override IRenderResult? Render(IRenderParms renderParms, CancellationToken token)
    {
        // A zero-sized target yields no result at all rather than an empty buffer.
        int height = renderParms.Height;
        int width = renderParms.Width;
        if (height == 0 || width == 0)
        {
            return null;
        }

        // Rate from slow to fast: 1600 to 100
        int currentTimingInterval = 1600 - (rate.GetValue(renderParms.Time) * 15);
        int currentDensity = density.GetValue(renderParms.Time);
        int currentMinIntensity = minIntensity.GetValue(renderParms.Time);
        int currentMaxIntensity = maxIntensity.GetValue(renderParms.Time);

        // The list is reseeded when the pixel count changes, and also when the color count
        // changes, which keeps every stored ColorIndex inside the palette.
        if (renderParms.NumPixels != pixelList.Count || renderParms.ColorCount != lastColorCount || mode.Value != lastMode || layout.Value != lastLayout)
        {
            pixelList.Clear();
            lastColorCount = renderParms.ColorCount;
            lastMode = mode.Value;
            lastLayout = layout.Value;
        }

        // This check comes after the list bookkeeping, so a mode or layout change is still
        // recorded while density is zero.
        if (currentDensity == 0)
        {
            return null;
        }

        RenderRgbArray.CheckSize(renderParms, ref buffer);

        // When no time has passed, the previous buffer is returned untouched, so pixel states are
        // not advanced twice for the same moment.
        if (GetMillisecondsSinceLastRender(renderParms.Time) == 0)
        {
            return buffer;
        }

        // Fill with background color
        buffer.Clear();

        // Any mode not matched below, including twinkle, falls through to RenderTwinkle.
        switch (mode.Value)
        {
            case TwinkleMode.flash:
                RenderFlash(renderParms, currentTimingInterval, currentDensity, (byte) currentMaxIntensity);
                break;
            case TwinkleMode.pulse:
                RenderPulse(renderParms, currentTimingInterval, currentDensity, currentMinIntensity, currentMaxIntensity);
                break;
            case TwinkleMode.solid:
                RenderSolid(renderParms, currentTimingInterval, currentDensity, (byte) currentMaxIntensity);
                break;
            case TwinkleMode.sparkle:
                RenderSparkle(renderParms, currentDensity, (byte)currentMaxIntensity);
                break;
            default:
                RenderTwinkle(renderParms, currentTimingInterval, currentDensity, currentMinIntensity, currentMaxIntensity);
                break;
        }

        return buffer;
    }

    public override void ResetParms()
    {
        rate.SetLockedValue(50);
        // Defaults: middle rate, a quarter density, twinkle mode, random layout and the full
        // intensity range.
        density.SetLockedValue(25);
        mode.Value = TwinkleMode.twinkle;
        layout.Value = TwinkleLayout.random;
        minIntensity.SetLockedValue(0);
        maxIntensity.SetLockedValue(255);
    }

    protected override void ResetStateInner()
    {
        // Clearing the list makes the next render reseed every pixel with fresh random states.
        pixelList.Clear();
    }
    protected override void DisconnectEvents()
    {
        mode.ValueChanged -= Mode_ValueChanged;
    }
    /// <summary>
    /// The handler is attached only once the UI exists and is removed in DisconnectEvents, so the
    /// enabled states track the mode only between those two calls.
    /// </summary>
    public override void OnUICreated()
    {
        mode.ValueChanged += Mode_ValueChanged;
    }

    private void Mode_ValueChanged(object? sender, EventArgs e)
    {
        var newMode = mode.Value;
        // Minimum intensity is read only by the pulse and twinkle routines, and solid and sparkle
        // render from density and intensity without a timed fade.
        minIntensity.IsEnabled = newMode is TwinkleMode.twinkle or TwinkleMode.pulse;
        rate.IsEnabled = newMode != TwinkleMode.solid && newMode != TwinkleMode.sparkle;
    }

    /// <summary>
    /// Each lit pixel shows at full maximum intensity for half the timing interval, then goes dark
    /// for a random number of ticks.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false)]
    private void RenderFlash(IRenderParms renderParms, int timingInterval, int currentDensity, byte currentMaxIntensity)
    {
        int numPixels = renderParms.NumPixels;

        // the renders can be called at different time interval
        // so we must convert back to ms and divide by number of
        // ms per timer tick
        int timingHalfInterval = timingInterval / EffectConstants.TimerMilliseconds / 2;
        // Random layout: higher density means shorter pauses, e.g. density 25 gives a pause of 0
        // to 75 ticks, and density 100 gives 0 ticks.
        int numberOfTicksOff = layout.Value == TwinkleLayout.interval ? intervalLayoutOffTicks : 101 - currentDensity;
        int randomOffTicks = layout.Value == TwinkleLayout.interval ? Math.Max(intervalLayoutOffTicks, timingHalfInterval) : 101 - currentDensity;
        int currentRowCounter;

        while (pixelList.Count < numPixels)
        {
            // Negative start states stagger the pixels so they do not all flash on the same frame.
            pixelList.Add(new TwinklePixel(-renderParms.ThreadSafeRandom.Next(randomOffTicks), renderParms.ThreadSafeRandom.Next(renderParms.ColorCount)));
        }

        currentRowCounter = 0;
        for (int pixelIndex = 0; pixelIndex < numPixels; pixelIndex++)
        {
            // In the interval layout, the counter reaches 100 only on every (100 / density)th
            // pixel, e.g. density 25 processes pixels 3, 7, 11 and so on; in the random layout,
            // the check is skipped and every pixel is processed.
            currentRowCounter += currentDensity;
            if (layout.Value == TwinkleLayout.interval && currentRowCounter < 100)
            {
                continue;
            }
            currentRowCounter -= 100;

            int state = pixelList[pixelIndex].State;

            // The state is read before the increment, so a pixel starting at 0 lights on the
            // following frame.
            pixelList[pixelIndex].State += 1;
            if (state >= 1)
            {
                int xGrid;
                // Math.DivRem returns the row as the quotient and the column as the remainder.
                int yGrid = Math.DivRem(pixelIndex, renderParms.Width, out xGrid);

                var color = renderParms.GetTransparentColor(pixelList[pixelIndex].ColorIndex, currentMaxIntensity / 255.0);
                buffer!.SetColor(xGrid, yGrid, color);
                // Drawn for states 1 through timingHalfInterval; the frame that reaches the end is
                // still drawn before the pixel is sent back to a random negative wait.
                if (state >= timingHalfInterval)
                {
                    pixelList[pixelIndex].State = -renderParms.ThreadSafeRandom.Next(numberOfTicksOff);
                }
            }
        }
    }

    /// <summary>
    /// Every pixel runs a repeating cycle whose length falls as density rises. A short low, medium,
    /// full, medium, low flash sits at phases 2 to 6 of each cycle.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false)]
    private void RenderSparkle(IRenderParms renderParms, int currentDensity, byte currentMaxIntensity)
    {
        int numPixels = renderParms.NumPixels;

        while (pixelList.Count < numPixels)
        {
            // A random starting phase of up to 10000 ticks spreads the flashes across pixels.
            pixelList.Add(new TwinklePixel(renderParms.ThreadSafeRandom.Next(10000), renderParms.ThreadSafeRandom.Next(renderParms.ColorCount)));
        }

        double intenseMaxIntensity = currentMaxIntensity / 255.0;
        double lowMaxIntensity = intenseMaxIntensity * 0.333;
        double mediumMaxIntensity = intenseMaxIntensity * 0.666;

        int currentRowCounter = 0;
        for (int pixelIndex = 0; pixelIndex < numPixels; pixelIndex++)
        {
            int state = pixelList[pixelIndex].State;
            // Unlike the other modes, the state advances before the interval skip, so skipped
            // pixels keep their phase moving.
            pixelList[pixelIndex].State += 1;

            currentRowCounter += currentDensity;
            if (layout.Value == TwinkleLayout.interval && currentRowCounter < 100)
            {
                continue;
            }
            currentRowCounter -= 100;

            if (currentDensity <= 0)
            {
                continue;
            }

            int xColumn;
            int yRow = Math.DivRem(pixelIndex, renderParms.Width, out xColumn);

            var color = renderParms.GetColor(pixelList[pixelIndex].ColorIndex);

            // The cycle length is 310 - 3 × density, e.g. 235 ticks at density 25 and 10 ticks at
            // density 100. Phases outside 2 to 6 leave the pixel at the background.
            switch (state % (310 - (currentDensity * 3)))
            {
                case 2:
                case 6:
                    buffer!.SetColor(xColumn, yRow, ColorUtils.AdjustAlpha(color, lowMaxIntensity));
                    continue;

                case 3:
                case 5:
                    buffer!.SetColor(xColumn, yRow, ColorUtils.AdjustAlpha(color, mediumMaxIntensity));
                    continue;

                case 4:
                    buffer!.SetColor(xColumn, yRow, ColorUtils.AdjustAlpha(color, intenseMaxIntensity));
                    continue;
            }
        }
    }

    /// <summary>
    /// Each lit pixel jumps to maximum intensity, then fades linearly to minimum over one timing
    /// interval before waiting to be relit.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false)]
    private void RenderPulse(IRenderParms renderParms, int timingInterval, int currentDensity, int currentMinIntensity, int currentMaxIntensity)
    {
        int numPixels = renderParms.NumPixels;

        // the renders can be called at different time interval
        // so we must convert back to ms and divide by number of
        // ms per timer tick
        int timingIntervalTicks = timingInterval / EffectConstants.TimerMilliseconds;

        // The initial setup must use the correct set of parameters,
        // so setting up at the start is the only way to get reliable results
        if (layout.Value == TwinkleLayout.interval)
        {
            int randomOffTicks = Math.Max(intervalLayoutOffTicks, timingIntervalTicks);
            while (pixelList.Count < numPixels)
            {
                pixelList.Add(new TwinklePixel(-renderParms.ThreadSafeRandom.Next(randomOffTicks), renderParms.ThreadSafeRandom.Next(renderParms.ColorCount)));
            }
        }
        else
        {
            while (pixelList.Count < numPixels)
            {
                // Random layout: waits of up to three intervals spread out the first lightings.
                int randomState = -renderParms.ThreadSafeRandom.Next(timingIntervalTicks * 3);
                int randomColor = renderParms.ThreadSafeRandom.Next(renderParms.ColorCount);
                pixelList.Add(new TwinklePixel(randomState, randomColor));
            }
        }

        int intensityRange = currentMaxIntensity - currentMinIntensity;
        int currentRowCounter = 0;

        for (int pixelIndex = 0; pixelIndex < numPixels; pixelIndex++)
        {
            currentRowCounter += currentDensity;
            if (layout.Value == TwinkleLayout.interval && currentRowCounter < 100)
            {
                continue;
            }
            currentRowCounter -= 100;

            int state = pixelList[pixelIndex].State;

            // A waiting pixel (state 0 or below) moves forward only with probability
            // currentDensity out of density's maximum. Density therefore controls how quickly dark
            // pixels relight, while lit pixels always advance.
            int randomState = renderParms.ThreadSafeRandom.Next(density.Maximum);
            if (state > 0 || randomState < currentDensity)
            {
                pixelList[pixelIndex].State += 1;
            }

            if (state >= 1)
            {
                if (state <= timingIntervalTicks)
                {
                    int xGrid;
                    int yGrid = Math.DivRem(pixelIndex, renderParms.Width, out xGrid);
                    // The fade fraction goes from 1 down to 0, e.g. with 40 interval ticks, state
                    // 10 gives 0.75, so intensity = min + 0.75 × (max − min).
                    double stepPercentOfTotal = Math.Max(0, (double)(timingIntervalTicks - state) / timingIntervalTicks);
                    byte intensity = (byte)Convert.ToInt32(currentMinIntensity + (stepPercentOfTotal * intensityRange));

                    var color = renderParms.GetTransparentColor(pixelList[pixelIndex].ColorIndex, intensity / 255.0);
                    buffer!.SetColor(xGrid, yGrid, color);
                }
                else if (layout.Value == TwinkleLayout.interval)
                {
                    pixelList[pixelIndex].State = -renderParms.ThreadSafeRandom.Next(intervalLayoutOffTicks);
                }
                else
                {
                    // Random layout: the fixed wait of one interval, plus the random gate above,
                    // sets the dark time.
                    pixelList[pixelIndex].State = -timingIntervalTicks;
                }
            }
        }
    }

    /// <summary>
    /// Lights a fixed subset of pixels at constant maximum intensity: each pixel's State is set
    /// once at seeding and never changes, and a pixel is drawn while that value is below density.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false)]
    private void RenderSolid(IRenderParms renderParms, int timingInterval, int currentDensity, byte currentMaxIntensity)
    {
        int numPixels = renderParms.NumPixels;

        // the renders can be called at different time interval
        // so we must convert back to ms and divide by number of
        // ms per timer tick
        int timingHalfInterval = timingInterval / EffectConstants.TimerMilliseconds / 2;

        double alphAdjust = currentMaxIntensity / 255.0;

        // Random layout: states 0 to 99 mean density 25 lights the pixels whose states fall in 0
        // to 24, about a quarter of them.
        int randomOffTicks = layout.Value == TwinkleLayout.interval ? Math.Max(intervalLayoutOffTicks, timingHalfInterval) : 100;

        while (pixelList.Count < numPixels)
        {
            pixelList.Add(new TwinklePixel(renderParms.ThreadSafeRandom.Next(randomOffTicks), renderParms.ThreadSafeRandom.Next(renderParms.ColorCount)));
        }

        int currentRowCounter = 0;
        for (int pixelIndex = 0; pixelIndex < numPixels; pixelIndex++)
        {
            currentRowCounter += currentDensity;
            if (layout.Value == TwinkleLayout.interval && currentRowCounter < 100)
            {
                continue;
            }
            currentRowCounter -= 100;

            int xGrid;
            int yGrid = Math.DivRem(pixelIndex, renderParms.Width, out xGrid);

            if (pixelList[pixelIndex].State < currentDensity)
            {
                var color = renderParms.GetColor(pixelList[pixelIndex].ColorIndex);
                buffer!.SetColor(xGrid, yGrid, ColorUtils.AdjustAlpha(color, alphAdjust));
            }
        }
    }
    /// <summary>
    /// Each lit pixel rises linearly from minimum to maximum over half the timing interval, falls
    /// back over the second half, then waits to be relit. Seeding and the density-gated advance
    /// match RenderPulse.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false)]
    private void RenderTwinkle(IRenderParms renderParms, int timingInterval, int currentDensity,
            int currentMinIntensity, int currentMaxIntensity)
    {
        int numPixels = renderParms.NumPixels;

        // the renders can be called at different time interval
        // so we must convert back to ms and divide by number of
        // ms per timer tick
        int timingIntervalTicks = timingInterval / EffectConstants.TimerMilliseconds;
        // With an odd tick count the half rounds down, e.g. 41 ticks give 20, so the rise ends at
        // state 20 and the fall ends at state 41.
        int timingHalfInterval = timingIntervalTicks / 2;

        // initial setup must match the correct layout
        if (layout.Value == TwinkleLayout.interval)
        {
            int randomOffTicks = Math.Max(intervalLayoutOffTicks, timingIntervalTicks);
            while (pixelList.Count < numPixels)
            {
                pixelList.Add(new TwinklePixel(-renderParms.ThreadSafeRandom.Next(randomOffTicks), renderParms.ThreadSafeRandom.Next(renderParms.ColorCount)));
            }
        }
        else
        {
            while (pixelList.Count < numPixels)
            {
                int randomState = -renderParms.ThreadSafeRandom.Next(timingIntervalTicks * 3);
                int randomColor = renderParms.ThreadSafeRandom.Next(renderParms.ColorCount);
                pixelList.Add(new TwinklePixel(randomState, randomColor));
            }
        }

        int intensityRange = currentMaxIntensity - currentMinIntensity;
        int currentRowCounter = 0;

        for (int pixelIndex = 0; pixelIndex < numPixels; pixelIndex++)
        {
            currentRowCounter += currentDensity;
            if (layout.Value == TwinkleLayout.interval && currentRowCounter < 100)
            {
                continue;
            }
            currentRowCounter -= 100;

            int state = pixelList[pixelIndex].State;

            int randomState = renderParms.ThreadSafeRandom.Next(density.Maximum);
            if (state > 0 || randomState < currentDensity)
            {
                pixelList[pixelIndex].State += 1;
            }

            if (state >= 1)
            {
                int xGrid;
                int yGrid = Math.DivRem(pixelIndex, renderParms.Width, out xGrid);

                if (state <= timingHalfInterval)
                {
                    // Rising edge, e.g. with a half interval of 20, state 10 gives 0.5 and state
                    // 20 gives full maximum.
                    double stepPercentOfTotal = (double)state / timingHalfInterval;
                    byte intensity = (byte)Convert.ToInt32(currentMinIntensity + (stepPercentOfTotal * intensityRange));
                    var color = renderParms.GetTransparentColor(pixelList[pixelIndex].ColorIndex, intensity / 255.0);
                    buffer!.SetColor(xGrid, yGrid, color);
                }
                else if (state <= timingIntervalTicks)
                {
                    // Falling edge, mirroring the rise, e.g. with 40 ticks, state 30 gives (40 −
                    // 30) / 20 = 0.5.
                    double stepPercentOfTotal = Math.Max(0, (double)(timingIntervalTicks - state) / timingHalfInterval);
                    byte intensity = (byte)Convert.ToInt32(currentMinIntensity + (stepPercentOfTotal * intensityRange));

                    var color = renderParms.GetTransparentColor(pixelList[pixelIndex].ColorIndex, intensity / 255.0);
                    buffer!.SetColor(xGrid, yGrid, color);
                }
                else if (layout.Value == TwinkleLayout.interval)
                {
                    pixelList[pixelIndex].State = -renderParms.ThreadSafeRandom.Next(intervalLayoutOffTicks);
                }
                else
                {
                    pixelList[pixelIndex].State = -timingIntervalTicks;
                }
            }
        }
    }
}
