/*
 * Draws a filled Archimedean spiral whose arms are coloured bands, centred at an adjustable point
 * and turned a little further on each frame. Render rebuilds the edge curves on every call.
 * GetSpiralPoints samples one curve per arm boundary, and each pair of neighbouring curves is
 * joined into a filled polygon. An optional pass strokes every boundary curve in white. The only
 * state kept between frames is angleState, which Render advances from the elapsed time and Speed,
 * and ResetStateInner sets back to zero.
 */
using System.Reflection;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

[Obfuscation(Exclude = true)]
sealed class EffectArchimedesSpiral : EffectBaseRALLEREX
{
    // saved parms
    private readonly ParmStartStop leftRight = new ParmStartStop("Left/Right", -50, 50, "Left", "Right", null);
    private readonly ParmStartStop topBottom = new ParmStartStop("Top/Bottom", -50, 50, "Top", "Bottom", null);
    private readonly ParmStartStop armWidth = new ParmStartStop("Arm Width", 1, 100, "Thin", "Fat", null);
    private readonly ParmStartStop armLength = new ParmStartStop("Arm Length", 1, 150, "Short", "Long", null);
    private readonly ParmBool highlight = new ParmBool("Highlight");
    private readonly ParmBool reverseSpiral = new ParmBool("Reverse Spiral");
    private readonly ParmStartStop paletteRepeat = new ParmStartStop("Palette_Repeat", 1, 5, "1", "5", null);
    private readonly ParmStartStop speed = new ParmStartStop("Speed", -50, 50, "Spiral In", "Spiral Out", null);

    // temp vars for rendering
    private double angleState;
    /// <summary>
    /// Rebuilt on every Render call. It holds paletteCount + 1 boundary curves: entry k and entry k
    /// + 1 are the two edges of band k. The highlight pass reads the same list.
    /// </summary>
    private List<List<SKPoint>> spiralPoints = [];
    private RenderSkia buffer = null!;

    public override int RecommendedThumbnailFrame => 4;

    public override void ReleaseResources()
    {
    }

    [Obfuscation(Exclude = false)]
    public override IRenderResult Render(IRenderParms renderParms, CancellationToken token)
    {
        var h = renderParms.Height;
        var w = renderParms.Width;
        if (h == 0 || w == 0)
         return null!;

        RenderSkia.CheckSize(renderParms, ref buffer!);

        var armWidthValue = armWidth.GetValue(renderParms.Time);
        // Arm width as a fraction of the parameter's maximum. For example, 10 out of a maximum of
        // 100 gives 0.1, so the spacing between turns is a tenth of the shorter side.
        var armWidthRatio = (float)armWidthValue / armWidth.Maximum;

        var repeats = paletteRepeat.GetValue(renderParms.Time);
        var paletteCount = renderParms.ColorCount * repeats;

        spiralPoints = new List<List<SKPoint>>();
        var spiralThickness = Math.Min(w, h) * armWidthRatio;

        // Because the radius is thickness × theta, half the diagonal divided by thickness is the
        // angle at which the spiral reaches the corners. One extra turn is added on top of that.
        // For example, 200×100 with thickness 10 gives 223.6 / 10 / 2 ≈ 11.18 + 6.28 ≈ 17.46 rad
        // at an Arm Length of 100. Adding angleState keeps the outer end moving with the rotation.
        var spiralMaxTheta = ((Math.Sqrt(w * w + h * h) / spiralThickness / 2.0) + (2.0 * Math.PI)) * armLength.GetValue(renderParms.Time) / 100 + angleState;

        var direction = reverseSpiral.Value;

        using var c = new SKCanvas(buffer.Bitmap);
        var lr = leftRight.GetValue(renderParms.Time);
        var tb = topBottom.GetValue(renderParms.Time);
        // Maps -50..50 onto the bitmap, so the default of 0 on a width of 200 puts the centre near
        // 99. All later drawing is relative to this point because of the Translate call.
        var centerX = w * (lr + 50) / (50 * 2 + 1);
        var centerY = h * (tb + 50) / (50 * 2 + 1);

        c.Translate(centerX, centerY);

        //render arms
        var angleOffset1 = angleState;
        // One band per palette entry, spaced evenly around the circle. For example, 3 colours
        // repeated twice gives 6 bands π/3 apart.
        double angleOffsetStep = (2.0 * Math.PI) / paletteCount;

        // This seed curve, one step before the first offset, is the leading edge of band 0. The
        // loop then only has to add each band's trailing edge.
        spiralPoints.Add(GetSpiralPoints(angleOffset1 - angleOffsetStep, spiralThickness, spiralMaxTheta, direction));

        for (int i = 0; i < paletteCount; angleOffset1 += angleOffsetStep, i++)
        {
            spiralPoints.Add(GetSpiralPoints(angleOffset1, spiralThickness, spiralMaxTheta, direction));

            var p1Index = spiralPoints.Count - 2;
            // The outward points of one edge are followed by the other edge reversed. This makes a
            // single closed outline around the band rather than a self-crossing shape.
            var pointsToUse = new List<SKPoint>(spiralPoints[p1Index]);
            var pointsReverse = new List<SKPoint>(spiralPoints[p1Index + 1]);
            pointsReverse.Reverse();
            pointsToUse.AddRange(pointsReverse);

            // Skips bands whose curves produced too few points to form an area, for example when
            // the offset is past the maximum angle.
            if (pointsToUse.Count > 2)
            {
                using var pnt = new SKPaint();
                // Cycling with i % ColorCount is what makes Palette_Repeat repeat the colour
                // sequence around the spiral.
                pnt.Color = renderParms.GetColor(i % renderParms.ColorCount);
                pnt.Style = SKPaintStyle.Fill;
                pnt.IsAntialias = true;
                using var path = new SKPath();
                path.AddPoly(pointsToUse.ToArray(), true);
                c.DrawPath(path, pnt);
            }
        }

        if (highlight.Value)
        {
            for (var i = 0; i < spiralPoints.Count; i++)
            {
                var edgePoints = spiralPoints[i];
                if (edgePoints.Count > 1)
                {
                    using var pnt = new SKPaint();
                    pnt.Color = SKColors.White;
                    pnt.Style = SKPaintStyle.Stroke;
                    pnt.IsAntialias = true;
                    using var path = new SKPath();
                    path.AddPoly(edgePoints.ToArray(), false);
                    c.DrawPath(path, pnt);
                }
            }
        }

        var totalDeltaMilliseconds = GetMillisecondsSinceLastRender(renderParms.Time);
        var s = speed.GetValue(renderParms.Time);
        // Converts Speed and elapsed milliseconds into radians. For example, Speed 12 over 40 ms
        // gives 12 × 40 / 200 / 50 = 0.048 rad. Negative speeds turn the other way.
        double deltaTheta = s * totalDeltaMilliseconds / 200.0 / 50.0;
        angleState -= deltaTheta;
        return buffer;
    }

    public override void ResetParms()
    {
        leftRight.SetLockedValue(0);
        topBottom.SetLockedValue(0);
        speed.SetLockedValue(12);
        paletteRepeat.SetLockedValue(1);
        armWidth.SetLockedValue(10);
        armLength.SetLockedValue(100);
        highlight.Value = false;
        reverseSpiral.Value = false;
    }

    protected override void ResetStateInner()
    {
        angleState = 0;
    }

    protected override IParm[] GetParmsStorage()
    {
        return [leftRight, topBottom, speed, paletteRepeat, armWidth, armLength, highlight, reverseSpiral];
    }

    public override object[] GetParmsUI()
    {
        return [paletteRepeat, armWidth, armLength, speed, reverseSpiral, highlight, leftRight, topBottom];
    }

    /// <summary>
    /// Samples r = thickness × θ every 5 degrees, rotated by angleOffset. Returns an empty list
    /// when the offset is at or beyond spiralMaxTheta.
    /// </summary>
    private static List<SKPoint> GetSpiralPoints(double angleOffset, float spiralThickness, double spiralMaxTheta, bool direction)
    {
        var points = new List<SKPoint>();
        var spiralAngleStep = 5 * Math.PI / 180.0;

        // Subtracting the offset makes every arm stop at the same absolute angle, spiralMaxTheta,
        // so all bands end together.
        var rotatedMaximumTheta = spiralMaxTheta - angleOffset;
        for (float spiralTheta = 0.0F; spiralTheta < rotatedMaximumTheta; spiralTheta += (float)spiralAngleStep)
        {
            var r = spiralThickness * spiralTheta;
            var rotatedSpiralTheta = angleOffset + spiralTheta;
            var x = (float)(r * Math.Cos(rotatedSpiralTheta));
            var y = (float)(r * Math.Sin(rotatedSpiralTheta));

            // Swapping x and y mirrors the curve across the diagonal, which reverses the spiral's
            // winding.
            if (direction) points.Add(new SKPoint(y, x));
            else points.Add(new SKPoint(x, y));
        }

        return points;
    }
}
