/*
 * Draws a picture from the current audio in one of seven styles: a frequency spectrum, a scrolling
 * power waveform (outline or filled), colour-organ lines per frequency or pitch bin, a single
 * peak-driven intensity gradient, or a whole-frame colour picked by the peak. Render rejects empty
 * sizes and missing audio, makes sure the bitmap fits, and hands off to the renderer for the
 * chosen style. Each renderer reads Scale, the frequency range, Baseline and the flip options
 * itself. The waveform styles are the only ones that keep history between frames, in waveList,
 * which reset or a baseline change clears. Once the UI exists, changes to Style enable or disable
 * the parameters that apply.
 */
using System.Reflection;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

[Obfuscation(Exclude = true)]
sealed class EffectAudio : EffectBaseRALLEREX
{
    #region Enums

    [Obfuscation(Exclude = true)]
    private enum EffectStyle
    {
        spectrum,
        wave_outline,
        wave_fill,
        color_organ_freq,
        color_organ_pitch,
        color_intensity,
        color_selector
    };
    [Obfuscation(Exclude = true)]
    private enum Baseline
    {
        bottom,
        middle,
        left,
        center
    };
    [Obfuscation(Exclude = true)]
    private enum ColorDirection
    {
        horizontally,
        vertically
    };
    #endregion

    private readonly ParmStartStop scale = new("Scale", -50, 50, "Smaller", "Bigger", null);
    private readonly ParmRange freqRange = new("Freq Range (Hz)", 40, 3000, 10, true, "{0} - {1}");
    private readonly ParmEnum<EffectStyle> effectStyle = new("Style");
    private readonly ParmEnum<Baseline> baseline = new("Baseline");
    private readonly ParmEnum<ColorDirection> colorDirection = new("Color varies");
    private readonly ParmBool flipVertical = new("Flip Vertical");
    private readonly ParmBool flipHorizontal = new("Flip Horizontal");

    /// <summary>
    /// The baseline the current contents of waveList were measured for. Its samples are scaled to a
    /// different axis under another baseline.
    /// </summary>
    private Baseline lastWaveBaseline;
    /// <summary>
    /// Waveform history, newest sample first. It is trimmed to the width for the bottom and middle
    /// baselines and to the height for left and center.
    /// </summary>
    private readonly LinkedList<int> waveList = [];
    private RenderSkia buffer = null!;

    public override int MaxColorsUsed => 6;

    public override bool TakeBrightestFrame => true;

    public override bool UsesAudio => true;

    protected override IParm[] GetParmsStorage()
    {
        return [scale, freqRange, baseline, colorDirection, effectStyle, flipVertical, flipHorizontal];
    }

    public override void ReleaseResources()
    {
    }

    [Obfuscation(Exclude = false)]
    public override IRenderResult Render(IRenderParms renderParms, CancellationToken token)
    {
        // An empty size or a frame with no audio yields no result instead of drawing.
        if (renderParms.Height == 0 || renderParms.Width == 0)
         return null!;

        if (renderParms.Time.AudioData == null)
         return null!;

        RenderSkia.CheckSize(renderParms, ref buffer!);

        // A Style value not listed here leaves the buffer as it was, but the buffer is still
        // returned.
        switch (effectStyle.Value)
        {
            case EffectStyle.spectrum:
                RenderSpectrum(renderParms, token);
                break;
            case EffectStyle.wave_outline:
                RenderWaveform(renderParms, false);
                break;
            case EffectStyle.wave_fill:
                RenderWaveform(renderParms, true);
                break;
            case EffectStyle.color_organ_freq:
                RenderColorOrgan(renderParms, false, token);
                break;
            case EffectStyle.color_organ_pitch:
                RenderColorOrgan(renderParms, true, token);
                break;
            case EffectStyle.color_intensity:
                RenderColorIntensity(renderParms, token);
                break;
            case EffectStyle.color_selector:
                RenderColorSelector(renderParms, token);
                break;
        }

        return buffer;
    }

    public override void ResetParms()
    {
        scale.SetLockedValue(0);
        freqRange.Reset();
        baseline.Value = Baseline.bottom;
        colorDirection.Value = ColorDirection.vertically;
        effectStyle.Value = EffectStyle.spectrum;
        flipVertical.Value = false;
        flipHorizontal.Value = false;
    }

    protected override void ResetStateInner()
    {
        // Only the waveform history carries over between frames. Style and scale are read again on
        // each render.
        waveList.Clear();
    }

    public override object[] GetParmsUI()
    {
        return [effectStyle, baseline, colorDirection, scale, freqRange, flipVertical, flipHorizontal];
    }

    #region UI event handlers

    /// <summary>
    /// The handler is attached only once the UI exists, and DisconnectEvents removes it, so the two
    /// calls must stay paired.
    /// </summary>
    public override void OnUICreated()
    {
        effectStyle.ValueChanged += EffectStyle_ValueChanged;
    }

    protected override void DisconnectEvents()
    {
        effectStyle.ValueChanged -= EffectStyle_ValueChanged;
    }

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    private void EffectStyle_ValueChanged(object sender, EventArgs e)
    {
        // The frequency range is used by every style that reads a spectrum or a peak, which is all
        // styles except the two waveforms.
        freqRange.IsEnabled = (effectStyle.Equals(EffectStyle.spectrum) ||
                               effectStyle.Equals(EffectStyle.color_organ_freq) ||
                               effectStyle.Equals(EffectStyle.color_organ_pitch) ||
                               effectStyle.Equals(EffectStyle.color_intensity) ||
                               effectStyle.Equals(EffectStyle.color_selector));
        // Colour direction is only read by the spectrum and waveform renderers. The colour styles
        // choose their own gradient axis.
        colorDirection.IsEnabled = (effectStyle.Equals(EffectStyle.spectrum) ||
                                    effectStyle.Equals(EffectStyle.wave_outline) ||
                                    effectStyle.Equals(EffectStyle.wave_fill));
        // The selector fills the whole canvas with one colour, so flipping and baseline have no
        // effect on it.
        flipHorizontal.IsEnabled = (!effectStyle.Equals(EffectStyle.color_selector));
        flipVertical.IsEnabled = (!effectStyle.Equals(EffectStyle.color_selector));
        baseline.IsEnabled = (!effectStyle.Equals(EffectStyle.color_selector));
    }
    #endregion

    [Obfuscation(Exclude = false)]
    private void RenderColorOrgan(IRenderParms renderParms, bool usePitch, CancellationToken cancellationToken)
    {
        int height = renderParms.Height;
        int width = renderParms.Width;
        var bl = baseline.Value;
        var fVert = flipVertical.Value;
        var fHoriz = flipHorizontal.Value;
        var start = freqRange.StartValue;
        var end = freqRange.EndValue;
        double[] spectrum;
        double scaleVal = scale.GetValue(renderParms.Time);
        // Scale -50..50 is stretched unevenly: negative values × 1.9 and positive × 9. So -50, 0
        // and 50 give factors 5e-5, 1e-3 and 5.5e-3 after the division by 100000.
        scaleVal = scaleVal < 0 ? scaleVal * (190.0 / 100.0) : scaleVal * (900.0 / 100.0);
        var scaleFactor = (100.0 + scaleVal) / 100000.0;
        using var c = new SKCanvas(buffer.Bitmap);
        using var pnt = new SKPaint();
        pnt.IsAntialias = false;
        pnt.Style = SKPaintStyle.Stroke;
        pnt.StrokeWidth = 0;

        switch (bl)
        {
            case Baseline.bottom:
                spectrum = renderParms.Time.AudioData?.GetAudioSpectrumLog(renderParms.Time.SequenceTime, height, start, end, usePitch, cancellationToken);
                if (spectrum != null && spectrum.Length == height)
                {
                    for (var rw = 0; rw < height; rw++)
                    {
                        var rwRatio = (double)rw / height;
                        var ff = Math.Min(1.0, spectrum[rw] * scaleFactor);
                        pnt.Color = renderParms.GetMultiColorBlend(rwRatio, false).AdjustAlpha(ff);
                        // Unflipped, bin 0 is drawn at the bottom row and higher bins go upward.
                        var row = fVert ? rw : height - 1 - rw;
                        c.DrawLine(0, row, renderParms.Width, row, pnt);
                    }
                }
                break;
            case Baseline.middle:
                var halfHeight = height / 2;
                spectrum = renderParms.Time.AudioData?.GetAudioSpectrumLog(renderParms.Time.SequenceTime, halfHeight, start, end, usePitch, cancellationToken);
                if (spectrum != null && spectrum.Length == halfHeight)
                {
                    for (var rw = 0; rw < halfHeight; rw++)
                    {
                        var rwRatio = (double)rw / halfHeight;
                        var colorRatio = fVert ? rwRatio : 1 - rwRatio;

                        // Unflipped, the highest bin sits at the centre and bin 0 at the top and
                        // bottom edges. Flipping swaps this. Each value is drawn on the line above
                        // and the line below the midpoint.
                        var row = fVert ? rw : halfHeight - 1 - rw;
                        var ff = Math.Min(1.0, spectrum[row] * scaleFactor);
                        pnt.Color = renderParms.GetMultiColorBlend(colorRatio, false).AdjustAlpha(ff);

                        var top = halfHeight - 1 - rw;
                        var bottom = halfHeight + rw;
                        c.DrawLine(0, top, renderParms.Width, top, pnt);
                        c.DrawLine(0, bottom, renderParms.Width, bottom, pnt);
                    }
                }
                break;
            case Baseline.left:
                spectrum = renderParms.Time.AudioData?.GetAudioSpectrumLog(renderParms.Time.SequenceTime, width, start, end, usePitch, cancellationToken);
                if (spectrum != null && spectrum.Length == width)
                {
                    for (var col = 0; col < width; col++)
                    {
                        var colRatio = (double)col / width;
                        // Only the drawing column is mirrored. The colour and the bin still follow
                        // col, so the gradient flips along with the data.
                        var col2 = fHoriz ? width - 1 - col : col;
                        var ff = Math.Min(1.0, spectrum[col] * scaleFactor);
                        pnt.Color = renderParms.GetMultiColorBlend(colRatio, false).AdjustAlpha(ff);

                        c.DrawLine(col2, 0, col2, renderParms.Height, pnt);
                    }
                }
                break;
            case Baseline.center:
                var halfWidth = width / 2;
                spectrum = renderParms.Time.AudioData?.GetAudioSpectrumLog(renderParms.Time.SequenceTime, halfWidth, start, end, usePitch, cancellationToken);
                if (spectrum != null && spectrum.Length == halfWidth)
                {
                    for (var col = 0; col < halfWidth; col++)
                    {
                        var colRatio = (double)col / halfWidth;
                        var colorRatio = fHoriz ? 1 - colRatio : colRatio;

                        // The bin index is mirrored with the horizontal flip, while left and right
                        // spread outward from the middle column pair.
                        var col2 = fHoriz ? halfWidth - 1 - col : col;
                        var ff = Math.Min(1.0, spectrum[col2] * scaleFactor);
                        pnt.Color = renderParms.GetMultiColorBlend(colorRatio, false).AdjustAlpha(ff);

                        var left = halfWidth - 1 - col;
                        var right = halfWidth + col;
                        c.DrawLine(left, 0, left, renderParms.Height, pnt);
                        c.DrawLine(right, 0, right, renderParms.Height, pnt);
                    }
                }
                break;
        }
    }

    [Obfuscation(Exclude = false)]
    private void RenderWaveform(IRenderParms renderParms, bool fill)
    {
        int l, i, currentValue, previousValue;
        int h = renderParms.Height;
        int w = renderParms.Width;
        var bl = baseline.Value;
        var colorVertically = colorDirection.Value == ColorDirection.vertically;
        var fVert = flipVertical.Value;
        var fHoriz = flipHorizontal.Value;

        // Samples are stored in pixels of the old axis, so a baseline change would misplace them
        // if they were kept.
        if (bl != lastWaveBaseline)
        {
            waveList.Clear();
            lastWaveBaseline = bl;
        }

        double scaleVal = scale.GetValue(renderParms.Time);
        scaleVal = scaleVal < 0 ? scaleVal * (190.0 / 100.0) : scaleVal * (900.0 / 100.0);
        // Same Scale stretch as the other styles, but divided by 100, so 0 leaves the power
        // unchanged and 50 multiplies it by 5.5 before the cap at 1.
        var factor = (100.0 + scaleVal) / 100.0;
        var powerVal = Math.Min(1.0, renderParms.Time.CurrentAudioPower * factor);

        switch (bl)
        {
            case Baseline.bottom:
                // Convert.ToInt32 rounds to the nearest even integer on ties. The clamp keeps the
                // value within the rows, for example 0..99 for a height of 100.
                currentValue = Math.Clamp(Convert.ToInt32(powerVal * h), 0, Math.Max(h - 1, 0));
                waveList.AddFirst(currentValue);
                while (waveList.Count > w)
                    waveList.RemoveLast();

                if (h > 0 && w > 0)
                {
                    i = 0;
                    previousValue = currentValue;
                    foreach (var cur in waveList)
                    {
                        var lowVal = fill ? 0 : Math.Min(previousValue, cur);
                        var highVal = Math.Max(previousValue, cur);

                        // Older samples fade linearly. With w = 100, the newest has alpha 1 and
                        // the entry at i = 50 has 0.5.
                        var scaleFactor = 1.0 - (double)i / w;
                        for (l = lowVal; l <= highVal; l++)
                        {
                            // Colour follows either the pixel's height or the sample's age,
                            // depending on Color varies.
                            var c = colorVertically ? (double)l / h : (double)i / w;
                            var clr = renderParms.GetMultiColorBlend(c, false).AdjustAlpha(scaleFactor);
                            var x = fHoriz ? w - 1 - i : i;
                            var y = fVert ? l : h - 1 - l;
                            buffer.SetColor(x, y, clr);
                        }

                        previousValue = cur;
                        i++;
                    }
                }
                break;
            case Baseline.middle:
                var halfway = h / 2;
                currentValue = Math.Clamp(Convert.ToInt32(powerVal * halfway), 0, Math.Max(halfway - 1, 0));
                waveList.AddFirst(currentValue);
                while (waveList.Count > w)
                    waveList.RemoveLast();

                // The check tests only the divisor that the chosen colour ratio uses.
                if ((colorVertically && (halfway > 0)) || (!colorVertically && (w > 0)))
                {
                    i = 0;
                    previousValue = currentValue;
                    foreach (var cur in waveList)
                    {
                        var lowVal = fill ? 0 : Math.Min(previousValue, cur);
                        var highVal = Math.Max(previousValue, cur);

                        var scaleFactor = 1.0 - (double)i / w;
                        for (l = lowVal; l <= highVal; l++)
                        {
                            var c = colorVertically ? (double)l / halfway : (double)i / w;
                            var clr = renderParms.GetMultiColorBlend(c, false).AdjustAlpha(scaleFactor);
                            var x = fHoriz ? w - 1 - i : i;
                            // Mirrored above and below the middle row, so each sample spans up to
                            // 2 × value + 1 rows.
                            buffer.SetColor(x, halfway - l, clr);
                            buffer.SetColor(x, halfway + l, clr);
                        }

                        previousValue = cur;
                        i++;
                    }
                }
                break;
            case Baseline.left:
                currentValue = Math.Clamp(Convert.ToInt32(powerVal * w), 0, Math.Max(w - 1, 0));
                waveList.AddFirst(currentValue);
                // History length follows the height here because samples scroll down the rows.
                while (waveList.Count > h)
                    waveList.RemoveLast();

                if (h > 0 && w > 0)
                {
                    l = 0;
                    previousValue = currentValue;
                    foreach (var cur in waveList)
                    {
                        var lowVal = fill ? 0 : Math.Min(previousValue, cur);
                        var highVal = Math.Max(previousValue, cur);

                        // In the side baselines, l counts samples (rows) and i runs across the
                        // value, which is the reverse of the bottom and middle cases.
                        var scaleFactor = 1.0 - (double)l / h;
                        for (i = lowVal; i <= highVal; i++)
                        {
                            var c = colorVertically ? (double)l / h : (double)i / w;
                            var clr = renderParms.GetMultiColorBlend(c, false).AdjustAlpha(scaleFactor);
                            var x = fHoriz ? w - 1 - i : i;
                            var y = fVert ? l : h - 1 - l;
                            buffer.SetColor(x, y, clr);
                        }

                        previousValue = cur;
                        l++;
                    }
                }
                break;
            case Baseline.center:
                var halfWidth = w / 2;
                // Clamping to halfWidth-1 keeps halfWidth+i inside the buffer for even
                // widths.
                currentValue = Math.Clamp(Convert.ToInt32(powerVal * halfWidth), 0, Math.Max(halfWidth - 1, 0));
                waveList.AddFirst(currentValue);
                while (waveList.Count > h)
                    waveList.RemoveLast();

                if (colorVertically && (h > 0) || (!colorVertically && (halfWidth > 0)))
                {
                    l = 0;
                    previousValue = currentValue;
                    foreach (var cur in waveList)
                    {
                        var lowVal = fill ? 0 : Math.Min(previousValue, cur);
                        var highVal = Math.Max(previousValue, cur);

                        var scaleFactor = 1.0 - (double)l / h;
                        for (i = lowVal; i <= highVal; i++)
                        {
                            var c = colorVertically ? (double)l / h : (double)i / halfWidth;
                            var clr = renderParms.GetMultiColorBlend(c, false).AdjustAlpha(scaleFactor);
                            var y = fVert ? l : h - 1 - l;
                            // Mirrored to both sides of the middle column.
                            buffer.SetColor(halfWidth - i, y, clr);
                            buffer.SetColor(halfWidth + i, y, clr);
                        }

                        previousValue = cur;
                        l++;
                    }
                }
                break;
        }
    }

    [Obfuscation(Exclude = false)]
    private void RenderColorIntensity(IRenderParms renderParms, CancellationToken cancellationToken)
    {
         if(renderParms.Time.AudioData == null)
                return;

        int height = renderParms.Height;
        int width = renderParms.Width;
        var bl = baseline.Value;
        var fVert = flipVertical.Value;
        var fHoriz = flipHorizontal.Value;

        double scaleVal = scale.GetValue(renderParms.Time);
        scaleVal = scaleVal < 0 ? scaleVal * (190.0 / 100.0) : scaleVal * (900.0 / 100.0);
        var scaleFactor = (100.0 + scaleVal) / 100000.0;

        var start = freqRange.StartValue;
        var end = freqRange.EndValue;

        var peakLevel = renderParms.Time.AudioData.GetAudioSpectrumPeak(renderParms.Time.SequenceTime, start, end, cancellationToken);

        // For example, at scale 0 a peak of 500 gives alpha 0.5, and any peak of 1000 or more is
        // fully opaque.
        var finalPeak = Math.Min(1.0, peakLevel * scaleFactor);

        using var c = new SKCanvas(buffer.Bitmap);
        using var pnt = new SKPaint();
        pnt.IsAntialias = false;
        pnt.Style = SKPaintStyle.Stroke;
        pnt.StrokeWidth = 0;

        switch (bl)
        {
            case Baseline.bottom:
                for (var rw = 0; rw < height; rw++)
               {
                    var tmpRw = (double)rw / height;
                    pnt.Color = renderParms.GetMultiColorBlend(tmpRw, false).AdjustAlpha(finalPeak);
                    var row = fVert ? rw : height - 1 - rw;
                    c.DrawLine(0, row, renderParms.Width, row, pnt);
                }
                break;
            case Baseline.middle:
                for (var rw = 0; rw < height; rw++)
               {
                    var tmpRw = (double)rw / height;
                    // Folds the row position so both edges map to 0 and the middle to 1. For
                    // example, with h = 100, rw = 25 gives 0.5. Unflipped, this is inverted so the
                    // middle uses the start of the palette.
                    if (tmpRw > 0.5)
                        tmpRw = 1 - tmpRw;
                    tmpRw *= 2;
                    if (!fVert)
                        tmpRw = 1 - tmpRw;
                    pnt.Color = renderParms.GetMultiColorBlend(tmpRw, false).AdjustAlpha(finalPeak);
                    c.DrawLine(0, rw, renderParms.Width, rw, pnt);
                }
                break;
            case Baseline.left:
                for (var col = 0; col < width; col++)
               {
                    var tmpCol = (double)col / width;
                    pnt.Color = renderParms.GetMultiColorBlend(tmpCol, false).AdjustAlpha(finalPeak);
                    var col2 = fHoriz ? width - 1 - col : col;
                    c.DrawLine(col2, 0, col2, renderParms.Height, pnt);
                }
                break;
            case Baseline.center:
                for (var col = 0; col < width; col++)
               {
                    var tmpCol = (double)col / width;
                    // Same fold as the middle case, across columns. Here the inversion happens
                    // only when flipped horizontally.
                    if (tmpCol > 0.5)
                        tmpCol = 1 - tmpCol;
                    tmpCol *= 2;
                    if (fHoriz)
                        tmpCol = 1 - tmpCol;
                    pnt.Color = renderParms.GetMultiColorBlend(tmpCol, false).AdjustAlpha(finalPeak);
                    c.DrawLine(col, 0, col, renderParms.Height, pnt);
                }
                break;
        }
    }

    [Obfuscation(Exclude = false)]
    private void RenderColorSelector(IRenderParms renderParms, CancellationToken cancellationToken)
    {
         if(renderParms.Time.AudioData == null)
                return;

        double scaleVal = scale.GetValue(renderParms.Time);
        scaleVal = scaleVal < 0 ? scaleVal * (190.0 / 100.0) : scaleVal * (900.0 / 100.0);
        var scaleFactor = (100.0 + scaleVal) / 100000.0;

        var start = freqRange.StartValue;
        var end = freqRange.EndValue;

        var peakLevel = renderParms.Time.AudioData.GetAudioSpectrumPeak(renderParms.Time.SequenceTime, start, end, cancellationToken);

        var finalPeak = Math.Min(1.0, peakLevel * scaleFactor);

        using var c = new SKCanvas(buffer.Bitmap);
        using var pnt = new SKPaint();
        pnt.IsAntialias = false;
        pnt.Style = SKPaintStyle.Fill;

        pnt.Color = renderParms.GetMultiColorBlend(finalPeak, false);
        c.DrawPaint(pnt);
    }

    [Obfuscation(Exclude = false)]
    private void RenderSpectrum(IRenderParms renderParms, CancellationToken cancellationToken)
    {
        if (renderParms.Time.AudioData == null)
            return;

        int height = renderParms.Height;
        int width = renderParms.Width;
        double scaleVal = scale.GetValue(renderParms.Time);
        scaleVal = scaleVal < 0 ? scaleVal * (190.0 / 100.0) : scaleVal * (900.0 / 100.0);
        var factor = (100.0 + scaleVal) / 100000.0;

        var start = freqRange.StartValue;
        var end = freqRange.EndValue;

        var colorVertically = colorDirection.Value == ColorDirection.vertically;
        var bl = baseline.Value;
        var fVert = flipVertical.Value;
        var fHoriz = flipHorizontal.Value;
        double[] spectrum;
        switch (bl)
        {
            case Baseline.bottom:
                spectrum = renderParms.Time.AudioData.GetAudioSpectrumLog(renderParms.Time.SequenceTime, width, start, end, cancellationToken);

                if (spectrum != null && spectrum.Length == width)
                {
                    // Multiplying the factor by the height once means each bar is spectrum ×
                    // factor pixels. For example, a bin of 300 at scale 0 on a height of 100 gives
                    // 30, so 31 pixels are set.
                    factor *= height; // precache this

                    for (var x = 0; x < width; x++)
                    {
                        var pixelCount = Math.Min(height - 1, Convert.ToInt32(spectrum[x] * factor));
                        for (var y = 0; y <= pixelCount; y++)
                        {
                            var c = colorVertically ? (double)y / height : (double)x / width;
                            var clr = renderParms.GetMultiColorBlend(c, false);
                            var x2 = fHoriz ? width - 1 - x : x;
                            var y2 = fVert ? y : height - 1 - y;
                            buffer.SetColor(x2, y2, clr);
                        }
                    }
                }
                break;
            case Baseline.middle:
                spectrum = renderParms.Time.AudioData.GetAudioSpectrumLog(renderParms.Time.SequenceTime, width, start, end, cancellationToken);
                if (spectrum != null && spectrum.Length == width)
                {
                    var halfway = height / 2;
                    factor *= halfway; // precache this

                    for (var x = 0; x < width; x++)
                    {
                        var pixelCount = Math.Min(halfway - 1, Convert.ToInt32(spectrum[x] * factor));
                        for (var y = 0; y <= pixelCount; y++)
                        {
                            var c = colorVertically ? (double)y / halfway : (double)x / width;
                            var clr = renderParms.GetMultiColorBlend(c, false);
                            var x2 = fHoriz ? width - 1 - x : x;
                            // Bars grow up and down from the middle, using rows halfway..halfway +
                            // n and halfway - 1 down to halfway - 1 - n, so the two halves never
                            // overlap.
                            buffer.SetColor(x2, halfway + y, clr);
                            buffer.SetColor(x2, halfway - 1 - y, clr);
                        }
                    }
                }
                break;
            case Baseline.left:
                // For side baselines the bins are laid out along the rows, so the bin count is the
                // height.
                spectrum = renderParms.Time.AudioData.GetAudioSpectrumLog(renderParms.Time.SequenceTime, height, start, end, cancellationToken);
                if (spectrum != null && spectrum.Length == height)
                {
                    factor *= width; // precache this

                    for (var y = 0; y < height; y++)
                    {
                        var pixelCount = Math.Min(width - 1, Convert.ToInt32(spectrum[y] * factor));
                        for (var x = 0; x <= pixelCount; x++)
                        {
                            var c = colorVertically ? (double)y / height : (double)x / width;
                            var clr = renderParms.GetMultiColorBlend(c, false);
                            var x2 = fHoriz ? width - 1 - x : x;
                            var y2 = fVert ? y : height - 1 - y;
                            buffer.SetColor(x2, y2, clr);
                        }
                    }
                }
                break;
            case Baseline.center:
                spectrum = renderParms.Time.AudioData.GetAudioSpectrumLog(renderParms.Time.SequenceTime, height, start, end, cancellationToken);
                if (spectrum != null && spectrum.Length == height)
                {
                    var halfway = width / 2;
                    factor *= halfway; // precache this

                    for (var y = 0; y < height; y++)
                    {
                        var pixelCount = Math.Min(halfway - 1, Convert.ToInt32(spectrum[y] * factor));
                        for (var x = 0; x <= pixelCount; x++)
                        {
                            var c = colorVertically ? (double)y / height : (double)x / halfway;
                            var clr = renderParms.GetMultiColorBlend(c, false);
                            var y2 = fVert ? y : height - 1 - y;
                            // Bars grow left and right from the middle column pair, in the same
                            // way as the middle baseline does vertically.
                            buffer.SetColor(halfway + x, y2, clr);
                            buffer.SetColor(halfway - 1 - x, y2, clr);
                        }
                    }
                }
                break;
        }
    }
}
