/*
 * Draws user-drawn vector sketches into a reusable Skia bitmap as a motion effect. Render places
 * the whole drawing with one canvas transform built from the anchor, offset, size and rotation
 * parameters. For each sketch group it then builds Skia paths (GetPaths) and trims them for chase
 * animation (ApplyChase). It strokes or fills them with a solid color or with a gradient from
 * CreateShader. Dashed strokes are split into one interleaved dash pattern per active color, and
 * each group's DashState carries the dash scroll position between frames until ResetStateInner
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

internal sealed class EffectSketch : EffectBaseRALLEREX
{
    /// <summary>
    /// Bitmap target kept between frames; RenderSkia.CheckSize fits it to the render parameters,
    /// and Render returns it as the result.
    /// </summary>
    private RenderSkia? buffer;

    /// <summary>
    /// Percent offset; Render multiplies it by three times the canvas width, so -50 to 50 moves the
    /// drawing up to 1.5 widths either way.
    /// </summary>
    private readonly ParmStartStop leftRight = new ParmStartStop("Left/Right", -50, 50, "Left", "Right", null, true);

    private readonly ParmStartStop topBottom = new ParmStartStop("Top/Bottom", -50, 50, "Top", "Bottom", null, true);

    /// <summary>
    /// Percent scale; Render divides by 100, so 5 to 400 gives a factor of 0.05 to 4 about the
    /// anchor point.
    /// </summary>
    private readonly ParmStartStop heightParm = new ParmStartStop("Height", 5, 400, "Short", "Tall", null, true);

    private readonly ParmStartStop widthParm = new ParmStartStop("Width", 5, 400, "Narrow", "Wide", null, true);

    private readonly ParmSides anchor = new ParmSides("Anchor");

    /// <summary>
    /// Degrees, applied about the anchor point.
    /// </summary>
    private readonly ParmStartStop rotation = new ParmStartStop("Rotation angle", -360, 360, "", "", null, true);

    private readonly ParmSketch sketch = new ParmSketch();

    public override int MaxColorsUsed => 0;

    public EffectSketch()
    {
    }

    protected override IParm[] GetParmsStorage()
    {
        // Storage order differs from the UI order because the sketch comes first here.
        return new IParm[7] { sketch, widthParm, heightParm, leftRight, topBottom, rotation, anchor };
    }

    public override object[] GetParmsUI()
    {
        return new object[7] { widthParm, heightParm, leftRight, topBottom, rotation, anchor, sketch };
    }

    public override int RecommendedThumbnailFrame
    {
        get
        {
            // Frame 1 is used unless some group chases or morphs, because those groups change
            // shape with progress; frame 20 is taken in that case.
            if (!sketch.GroupNodes.Any((SketchGroup g) => g.Chase.Value != 0 || g.Combine.Value == SketchGroup.CombineMode.Morph))
            {
                return 1;
            }
            return 20;
        }
    }

    public override bool TakeBrightestFrame => true;

    public override void ReleaseResources()
    {
    }

    public override IRenderResult? Render(IRenderParms renderParms, CancellationToken token)
    {
        // Creates or resizes the shared buffer before a canvas is opened on its bitmap.
        RenderSkia.CheckSize(renderParms, ref buffer);
        using SKCanvas canvas = new SKCanvas(buffer.Bitmap);
        float rotationAngle = rotation.GetValueF(renderParms.Time);
        float leftRightPercent = leftRight.GetValueF(renderParms.Time);
        float topBottomPercent = topBottom.GetValueF(renderParms.Time);
        int widthPercent = widthParm.GetValue(renderParms.Time);
        int heightPercent = heightParm.GetValue(renderParms.Time);
        // Example: Width 200 and leftRight 25 give dx = 3 * 200 * 0.25 = 150 pixels.
        float dx = 3f * renderParms.Width * (leftRightPercent / 100f);
        float dy = 3f * renderParms.Height * (topBottomPercent / 100f);
        // The canvas size cancels out, so scaleX is widthPercent / 100; for example, 150 gives
        // 1.5.
        float scaleX = renderParms.Width * widthPercent / 100f / renderParms.Width;
        float scaleY = renderParms.Height * heightPercent / 100f / renderParms.Height;
        float diagonal = (float)renderParms.DiagLen;
        // Elapsed time scales the dash scroll step at the end of each group, so the scroll speed
        // does not depend on frame rate.
        int millisecondsSinceLastRender = GetMillisecondsSinceLastRender(renderParms.Time);
        // Skia applies these four calls to each drawn point in reverse order. The point is first
        // shifted so the anchor sits at the origin, then scaled, then rotated, then moved to the
        // anchor plus the offset, so scaling and rotation pivot on the anchor.
        canvas.Translate(renderParms.Width * anchor.OriginX + dx, renderParms.Height * anchor.OriginY + dy);
        canvas.RotateDegrees(rotationAngle);
        canvas.Scale(scaleX, scaleY);
        canvas.Translate(-renderParms.Width * anchor.OriginX, -renderParms.Height * anchor.OriginY);
        foreach (SketchGroup groupNode in sketch.GroupNodes)
        {
            if (groupNode.Nodes.Count == 0)
            {
                continue;
            }
            // One progress value from 0 to 1 drives morphing, chase trims and color sampling for
            // this group.
            float timeRatio = (float)groupNode.Progress.GetValue01(renderParms.Time);
            // GetPaths is lazy; ToList builds every path now, and the list is kept so these paths
            // can be disposed after drawing.
            List<SKPath> paths = GetPaths(groupNode, timeRatio, renderParms).ToList();
            List<SKPath> chasedPaths = ApplyChase(paths, groupNode.Chase.Value, (float)groupNode.ChaseLength.GetValue01(renderParms.Time), timeRatio).ToList();
            using SKPaint paint = new SKPaint();
            paint.Style = ((!groupNode.IsFill.Value) ? SKPaintStyle.Stroke : SKPaintStyle.Fill);
            paint.IsAntialias = true;
            float strokeWidth01 = (float)groupNode.StrokeWidth.GetValue01(renderParms.Time);
            // Interpolates from 1 pixel at 0 to half the diagonal at 1; a 1000-pixel diagonal and
            // 0.5 give 0.5 + 250 = 250.5.
            paint.StrokeWidth = 1f - strokeWidth01 + strokeWidth01 * diagonal * 0.5f;
            paint.StrokeCap = groupNode.LineCap.Value;
            paint.StrokeMiter = diagonal * 0.25f * (float)groupNode.MiterLimit.GetValue01(renderParms.Time);
            // Round caps get round joins; every other cap uses miter joins limited by StrokeMiter.
            paint.StrokeJoin = ((groupNode.LineCap.Value == SKStrokeCap.Round) ? SKStrokeJoin.Round : SKStrokeJoin.Miter);
            int blur = groupNode.Blur.GetValue(renderParms.Time);
            if (blur > 0)
            {
                // Blur sigma scales with the diagonal: blur 10 on a 1000-pixel diagonal gives 5.
                paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, diagonal * blur * 0.0005f);
            }
            float dashOn = diagonal * (float)groupNode.DashOn.GetValue01(renderParms.Time);
            float dashOff = diagonal * (float)groupNode.DashOff.GetValue01(renderParms.Time);
            float dashPeriod = dashOn + dashOff;
            float dashPhase = 0f;
            float phaseStep = 0f;
            // Fills are never dashed, and a zero on-plus-off length turns dashing off.
            bool isDashed = paint.Style == SKPaintStyle.Stroke && dashPeriod > 0f;
            int colorPasses = ((!isDashed) ? 1 : groupNode.Colors.ActiveColorCount);
            float dashCycle = dashPeriod * colorPasses;
            if (isDashed)
            {
                // DashState counts whole dash cycles, so its fractional part picks the phase
                // within dashCycle.
                dashPhase = groupNode.DashState % 1f * dashCycle;
                phaseStep = dashPeriod;
                // Each color's gap is widened to cover the other colors' dashes, and the phase
                // steps one period per pass, so colors alternate along the line. Example: on 10,
                // off 5 and three colors give period 15, off 35, cycle 45, and passes at phases p,
                // p+15 and p+30.
                dashOff += (colorPasses - 1) * dashPeriod;
            }
            for (int i = 0; i < colorPasses; i++)
            {
                if (isDashed)
                {
                    paint.PathEffect = SKPathEffect.CreateDash(new float[2] { dashOn, dashOff }, dashPhase);
                }
                // Without dashing there is one pass, so only color 0 is used as the solid color.
                SKColor color = groupNode.Colors.GetColor(i, timeRatio);
                foreach (SKPath path in chasedPaths)
                {
                    using SKShader? shader = CreateShader(path, groupNode, timeRatio);
                    if (shader == null)
                    {
                        paint.Color = color;
                    }
                    else
                    {
                        paint.Shader = shader;
                    }
                    canvas.DrawPath(path, paint);
                }
                dashPhase += phaseStep;
            }
            // Releases the native paths from both lists once every pass has drawn them.
            foreach (SKPath path in paths.Union(chasedPaths))
            {
                path.Dispose();
            }
            // Only dashed groups have a nonzero cycle, so only they scroll.
            if (dashCycle > 0f)
            {
                // The step grows with speed, diagonal and elapsed time and shrinks with cycle
                // length. Example: speed 50, dashCycle 100, diagonal 1000 and 50 ms give 1 * 2 /
                // 100 * 20 * 1 = 0.4 of a cycle.
                float dashStep = groupNode.DashSpeed.GetValue(renderParms.Time) / 50f * 2f / dashCycle * (diagonal / 50f) * (millisecondsSinceLastRender / 50f);
                // The value lives on the group, so the scroll carries over to the next frame.
                groupNode.DashState -= dashStep;
            }
        }
        return buffer;
    }

    /// <summary>
    /// Yields paths in canvas pixels, and the caller owns and disposes each yielded path.
    /// </summary>
    private static IEnumerable<SKPath> GetPaths(SketchGroup groupNode, float timeRatio, IRenderParms renderParms)
    {
        switch (groupNode.Combine.Value)
        {
            // One path per sketch path; a null graphics path is skipped.
            case SketchGroup.CombineMode.None:
                {
                    foreach (SketchPath path in groupNode.Paths)
                    {
                        SKPath graphicsPath = path.GetGraphicsPath(renderParms.Width, renderParms.Height);
                        if (graphicsPath != null)
                        {
                            yield return graphicsPath;
                        }
                    }
                    break;
                }
            case SketchGroup.CombineMode.Morph:
                {
                    List<SketchPath> paths = groupNode.Paths.ToList();
                    // Example: three paths and timeRatio 0.75 give position 1.5, blending path 1
                    // into path 2 at t 0.5. At timeRatio 1 the position is 2, the second index is
                    // past the end, and null is passed as the next shape.
                    float position = timeRatio * (paths.Count - 1);
                    int morphPathIndex1 = (int)position;
                    int morphPathIndex2 = morphPathIndex1 + 1;
                    List<SKPoint> pts = paths[morphPathIndex1].GetFlattenedPoints(renderParms.Width, renderParms.Height);
                    List<SKPoint>? nextPts = ((morphPathIndex2 >= paths.Count) ? null : paths[morphPathIndex2].GetFlattenedPoints(renderParms.Width, renderParms.Height));
                    float t = position - morphPathIndex1;
                    SKPath morphedPath = SKPathInterpolation.Interpolate(pts, nextPts, t, false);
                    yield return morphedPath;
                    break;
                }
            case SketchGroup.CombineMode.Append:
                {
                    // Merges all sketch paths into one, so the chase and the gradient treat them
                    // as a single shape; the sources are disposed by their using.
                    SKPath combinedPath = new SKPath();
                    foreach (SketchPath path in groupNode.Paths)
                    {
                        using SKPath graphicsPath = path.GetGraphicsPath(renderParms.Width, renderParms.Height);
                        if (graphicsPath != null)
                        {
                            combinedPath.AddPath(graphicsPath);
                        }
                    }
                    yield return combinedPath;
                    break;
                }
        }
    }

    /// <summary>
    /// Trim bounds are fractions of each path's length. Every path comes back as a new path, even
    /// when chaseType matches no case and the paint has no effect, so the caller can dispose both
    /// lists.
    /// </summary>
    private static IEnumerable<SKPath> ApplyChase(IEnumerable<SKPath> paths, SketchGroup.ChaseType chaseType, float chaseLength, float timeRatio)
    {
        using SKPaint paint = new SKPaint();
        switch (chaseType)
        {
            // With chaseLength 1 the trim grows from nothing to the full path; a shorter length
            // leaves a window ending at timeRatio, so 0.6 and 0.2 give [0.4, 0.6].
            case SketchGroup.ChaseType.Fill_Start_to_End:
                paint.PathEffect = SKPathEffect.CreateTrim(Math.Max(timeRatio - chaseLength, 0f), timeRatio);
                break;
            // Mirror of the case above, growing from the end of the path.
            case SketchGroup.ChaseType.Fill_End_to_Start:
                paint.PathEffect = SKPathEffect.CreateTrim(1f - timeRatio, 1f - Math.Max(timeRatio - chaseLength, 0f));
                break;
            case SketchGroup.ChaseType.Fill_Inside_Out:
                {
                    // Two trims grow outward from the midpoint, each capped at 0.5 so neither half
                    // crosses it. Example: timeRatio 0.4 and chaseLength 0.2 give [0.3, 0.4] and
                    // [0.6, 0.7].
                    float halfRatio = timeRatio / 2f;
                    float innerStart = 0.5f - halfRatio;
                    float innerEnd = 0.5f + halfRatio;
                    float halfLength = chaseLength / 2f;
                    paint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(innerStart, Math.Min(0.5f, innerStart + halfLength)), SKPathEffect.CreateTrim(Math.Max(0.5f, innerEnd - halfLength), innerEnd));
                    break;
                }
            case SketchGroup.ChaseType.Fill_Outside_In:
                {
                    // Example: timeRatio 0.4 and chaseLength 0.2 give [0.1, 0.2] and [0.8, 0.9],
                    // closing in from both ends.
                    float halfRatio = timeRatio / 2f;
                    float outerStart = 1f - halfRatio;
                    float halfLength = chaseLength / 2f;
                    paint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(halfRatio - halfLength, halfRatio), SKPathEffect.CreateTrim(outerStart, outerStart + halfLength));
                    break;
                }
            case SketchGroup.ChaseType.Chase_Start_to_End:
                // The window width is always chaseLength. It moves from [-L, 0] to [1, 1 + L], so
                // it enters and leaves the path fully; 0.5 and 0.2 give [0.4, 0.6].
                paint.PathEffect = SKPathEffect.CreateTrim(timeRatio + chaseLength * (timeRatio - 1f), timeRatio * (1f + chaseLength));
                break;
            case SketchGroup.ChaseType.Chase_End_to_Start:
                {
                    // Same constant-width window run backwards, from [1, 1 + L] to [-L, 0].
                    float windowSpan = 1f + chaseLength;
                    paint.PathEffect = SKPathEffect.CreateTrim(1f - timeRatio * windowSpan, windowSpan * (1f - timeRatio));
                    break;
                }
            case SketchGroup.ChaseType.Chase_Inside_Out:
                {
                    // reach makes each half-window chaseLength/2 wide, starting at the midpoint
                    // and finishing past the ends. Example: timeRatio 0.5 and chaseLength 0.2 give
                    // reach 0.6 and trims [0.2, 0.3] and [0.7, 0.8].
                    float halfLength = chaseLength / 2f;
                    float reach = 0.5f + halfLength;
                    paint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(0.5f - timeRatio * reach, Math.Min(0.5f, (1f - timeRatio) * reach)), SKPathEffect.CreateTrim(Math.Max(0.5f, 1f - (1f - timeRatio) * reach), 0.5f + timeRatio * reach));
                    break;
                }
            case SketchGroup.ChaseType.Chase_Outside_In:
                {
                    // Same as the inside-out chase with timeRatio reversed, so the two windows
                    // travel inward.
                    float halfLength = chaseLength / 2f;
                    float reach = 0.5f + halfLength;
                    paint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(0.5f - (1f - timeRatio) * reach, Math.Min(0.5f, timeRatio * reach)), SKPathEffect.CreateTrim(Math.Max(0.5f, 1f - timeRatio * reach), 0.5f + (1f - timeRatio) * reach));
                    break;
                }
        }
        foreach (SKPath path in paths)
        {
            SKPath result = new SKPath();
            // The paint keeps its default fill style, so GetFillPath only applies the trim effect
            // and does not outline the path.
            paint.GetFillPath(path, result);
            yield return result;
        }
    }

    private static SKShader? CreateLinearGradient(SKPath path, SKColor[] gradientColors, SKShaderTileMode tileMode)
    {
        using SKPathMeasure pathMeasure = new SKPathMeasure(path, false, 1f);
        // CreateShader rejects paths with fewer than two points, so a first point exists here.
        SKPoint start = path.Points[0];
        SKPoint end = path.LastPoint;
        // A closed path, or one ending where it starts, would give a zero-length axis, so the
        // point halfway along its length becomes the end.
        if (pathMeasure.IsClosed || end == start)
        {
            end = pathMeasure.GetPosition(pathMeasure.Length / 2f);
        }
        // Ending the axis halfway makes mirrored colors run out and back once over the full
        // distance.
        if (tileMode == SKShaderTileMode.Mirror)
        {
            end = new SKPoint((start.X + end.X) / 2f, (start.Y + end.Y) / 2f);
        }
        return SKShader.CreateLinearGradient(start, end, gradientColors, tileMode);
    }

    private static SKShader? CreateRadialGradient(SKPath path, SKColor[] gradientColors, SKShaderTileMode tileMode)
    {
        // The center is the middle of the tight bounds, and the radius becomes the farthest
        // measured point from it.
        SKPoint center = MidPt(path.TightBounds);
        // A tiny nonzero start keeps the radius positive when every point sits on the center.
        float radius = 0.0001f;
        using (SKPath.RawIterator rawIterator = path.CreateRawIterator())
        {
            SKPoint[] points = new SKPoint[4];
            SKPathVerb verb;
            while ((verb = rawIterator.Next(points)) != SKPathVerb.Done)
            {
                // Only the end point of each move, line, quad or cubic is measured; curve control
                // points and other verbs are skipped.
                int lastPointIndex = -1;
                switch (verb)
                {
                    case SKPathVerb.Move:
                        lastPointIndex = 0;
                        break;
                    case SKPathVerb.Line:
                        lastPointIndex = 1;
                        break;
                    case SKPathVerb.Quad:
                        lastPointIndex = 2;
                        break;
                    case SKPathVerb.Cubic:
                        lastPointIndex = 3;
                        break;
                }
                if (lastPointIndex >= 0)
                {
                    radius = Math.Max(radius, SKPoint.Distance(center, points[lastPointIndex]));
                }
            }
        }
        if (tileMode == SKShaderTileMode.Mirror)
        {
            // Halving lets the mirrored colors go out and back within the shape's extent.
            radius /= 2f;
        }
        return SKShader.CreateRadialGradient(center, radius, gradientColors, tileMode);
    }

    private static SKShader? CreateShader(SKPath path, SketchGroup group, double timeRatio)
    {
        // Returns null, meaning a solid color, when the group has at most one active color, the
        // path has at most one point, or the pattern matches no case.
        int activeColorCount = group.Colors.ActiveColorCount;
        if (activeColorCount <= 1 || path.PointCount <= 1)
        {
            return null;
        }
        SKColor[] colors = new SKColor[activeColorCount];
        for (int i = 0; i < activeColorCount; i++)
        {
            colors[i] = group.Colors.GetColor(i, timeRatio);
        }
        switch (group.Pattern.Value)
        {
            case SketchGroup.ColorPattern.Radial:
                return CreateRadialGradient(path, colors, SKShaderTileMode.Clamp);
            case SketchGroup.ColorPattern.Radial_Mirror:
                return CreateRadialGradient(path, colors, SKShaderTileMode.Mirror);
            case SketchGroup.ColorPattern.Linear:
                return CreateLinearGradient(path, colors, SKShaderTileMode.Clamp);
            case SketchGroup.ColorPattern.Linear_Mirror:
                return CreateLinearGradient(path, colors, SKShaderTileMode.Mirror);
            case SketchGroup.ColorPattern.Sweep:
                {
                    SKPoint center = MidPt(path.TightBounds);
                    SKPoint firstPoint = path.Points[0];
                    if (colors.Length > 1 && center != firstPoint)
                    {
                        // Angle of the first point, measured clockwise from straight up on the
                        // y-down canvas: a point above the center gives 0, and one to the right
                        // gives 90.
                        float angle = (float)(Math.Atan2(firstPoint.X - center.X, center.Y - firstPoint.Y) / Math.PI * 180.0);
                        if (angle < 0f)
                        {
                            angle += 360f;
                        }
                        SKColor[] sweepColors = new SKColor[19];
                        // Skia's sweep starts at the +x direction, 270 degrees past straight up,
                        // so this finds which of 18 slots of 20 degrees faces the first point.
                        // Example: a first point to the right gives (90 + 270) / 20 = 18, which is
                        // slot 0.
                        int firstSlot = Convert.ToInt32((angle + 270.0) / 20.0) % 18;
                        for (int j = 0; j < 18; j++)
                        {
                            // Spreads the colors evenly round the ring, each blending toward the
                            // next and the last wrapping to the first. Example: three colors at j
                            // = 7 give position 1.17, a blend 0.17 of the way from color 1 to
                            // color 2.
                            double position = j / 18.0 * colors.Length;
                            int index = (int)position;
                            double percentage = position - index;
                            SKColor color = colors[index];
                            SKColor nextColor = colors[(index + 1) % colors.Length];
                            sweepColors[(firstSlot + j) % 18] = ColorUtils.Get2ColorBlend(color, nextColor, percentage);
                        }
                        // The 19th stop repeats the first, so the ring closes without a seam.
                        sweepColors[sweepColors.Length - 1] = sweepColors[0];
                        return SKShader.CreateSweepGradient(center, sweepColors);
                    }
                    // When the center equals the first point there is no direction, so the colors
                    // are used unrotated.
                    return SKShader.CreateSweepGradient(center, colors);
                }
            default:
                return null;
        }
    }

    private static float Radius(SKRect bounds)
    {
        return (float)(Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / 2.0);
    }

    private static SKPoint MidPt(SKRect bounds)
    {
        return new SKPoint(bounds.MidX, bounds.MidY);
    }

    public override void SetThumbnailParms()
    {
        base.SetThumbnailParms();
        // The text splits on commas into one long sketch entry and six short ones, the same count
        // and order as GetParmsStorage.
        String2Parms("GSVG%201 Append 0 0 0 0 R0R100R1.00R2.00R0.00 0 None FFFFFFFF-1;FFFFBF00-1;FF0000FF-0 0 True 100 Linear Butt~PPath%201 Mix  M 0.4792 0.7458 L 0.6042 0.7872 0.8238 0.5454 C 0.7771 0.4281 0.633 0.353 0.4847 0.4164 L 0.4792 0.7458~GSVG%202 Append 0 0 0 0 R0R100R1.00R2.00R0.00 0 None FF000000-0;FFFF1B00-1;FF0000FF-0 0 True 100 None Butt~PPath%201 Mix  M 0.4791 0.8743 L 0.5242 0.8859 0.6042 0.7926 C 0.5928 0.7535 0.5208 0.7096 0.4821 0.7486 L 0.4791 0.8743~GSVG%203 Append 0 0 0 0 R0R100R1.00R2.00R0.00 0 None FFF3FF49-1;FFFFA01E-1 0 True 100 Linear Butt~PPath%201 Mix  M 0.4788 0.4374 C 0.5675 0.3547 0.7683 0.3965 0.8238 0.5542 L 0.9375 0.2535 C 0.8333 0.2535 0.9167 0.004743 0.6458 0.004743 L 0.4788 0.4374~GSVG%204 Append 7 0 0 0 R0R100R1.00R2.00R0.00 0 None FF5A5A5A-1;FFFF1B00-1;FF0000FF-0 0 False 100 Linear Round~PPath%201 Mix  M 0.0625 0.0622 C 0.4291 0.01508 0.193 0.2744 0.1461 0.3441 -0.07673 0.6772 0.1793 0.4354 0.3043 0.4768 0.3833 0.5031 0.3462 0.6097 0.3251 0.6682 0.303 0.7296 0.2946 0.8148 0.3251 0.8755 0.3668 0.9584 0.4741 0.9792 0.5335 0.9792 0.596 0.9792 0.6823 0.9572 0.7418 0.9081 0.8059 0.8552 0.8579 0.7713 0.8668 0.7328~GSVG%205 Append 1 0 0 0 R0R100R1.00R2.00R0.00 0 None FF000000-1 0 False 100 None Round~PPath%201 Mix  M 0.9375 0.2743 L 0.8238 0.5542 0.8238 0.5542 0.5491 0.8452 C 0.4792 0.917 0.4792 0.8962 0.4793 0.8178 L 0.4788 0.4374 0.6458 0.02548~GSVG%206 Append 1 0 0 0 R0R100R1.00R2.00R0.00 0 None FF000000-1;00000000-1 0 False 100 Linear Round~PPath%201 Mix  M 0.8238 0.5542 C 0.8012 0.5124 0.7787 0.4705 0.7561 0.4287 0.7122 0.4127 0.6682 0.3967 0.6243 0.3807 0.5743 0.3928 0.5244 0.405 0.4744 0.4171~GSVG%207 Append 1 0 0 0 R0R100R1.00R2.00R0.00 0 None FFFFFFFF-1 0 False 100 None Round~PPath%201 Mix  M 0.628 0.3282 L 0.7322 0.07939,100,100,0,0,0,FFFF".Split(','));
    }

    public override void ResetParms()
    {
        // Restores an untransformed layout: 100 percent size, no offset, no rotation and every
        // anchor side cleared.
        sketch.ResetParms();
        widthParm.SetLockedValue(100);
        heightParm.SetLockedValue(100);
        leftRight.SetLockedValue(0);
        topBottom.SetLockedValue(0);
        rotation.SetLockedValue(0);
        anchor.SetAll(newValue: false);
    }

    protected override void ResetStateInner()
    {
        // Only SketchGroup nodes directly under the model root are cleared; a zero DashState puts
        // the dash phase back at the start of its cycle.
        foreach (SketchGroup group in sketch.Model.Root.Nodes.OfType<SketchGroup>())
        {
            group.DashState = 0f;
        }
    }
}
