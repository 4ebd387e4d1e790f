using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

internal sealed class EffectSketch : EffectBaseRALLEREX
{
    private RenderSkia? buffer;

    private readonly ParmStartStop leftRight = new ParmStartStop("Left/Right", -50, 50, "Left", "Right", null, true);

    private readonly ParmStartStop topBottom = new ParmStartStop("Top/Bottom", -50, 50, "Top", "Bottom", null, true);

    private readonly ParmStartStop heightParm = new ParmStartStop("Height", 5, 400, "Short", "Tall", null, true);

    private readonly ParmStartStop widthParm = new ParmStartStop("Width", 5, 400, "Narrow", "Wide", null, true);

    private readonly ParmSides anchor = new ParmSides("Anchor");

    private readonly ParmStartStop rotation = new ParmStartStop("Rotation angle", -360, 360, "", "", null, true);

    private readonly ParmSketch sketch = new ParmSketch();

    public override int MaxColorsUsed => 0;

    public EffectSketch()
    {
    }

    protected override IParm[] GetParmsStorage()
    {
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
            // Sketches with no chase and no morph look the same in every frame, so frame 1 is
            // enough. Animated ones need a later frame to show something.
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
        RenderSkia.CheckSize(renderParms, ref buffer);
        using SKCanvas sKCanvas = new SKCanvas(buffer.Bitmap);
        float valueF = rotation.GetValueF(renderParms.Time);
        float valueF2 = leftRight.GetValueF(renderParms.Time);
        float valueF3 = topBottom.GetValueF(renderParms.Time);
        int value = widthParm.GetValue(renderParms.Time);
        int value2 = heightParm.GetValue(renderParms.Time);
        // Offsets are percentages of three canvas widths, so the -50..50 range moves the drawing
        // up to 1.5 canvas sizes either way. For example, width 200 and value 25 gives 3 * 200 *
        // 0.25 = 150 px.
        float dx = 3f * (float)renderParms.Width * (valueF2 / 100f);
        float dy = 3f * (float)renderParms.Height * (valueF3 / 100f);
        // The canvas size cancels out, so the scale is just the percentage over 100. For example,
        // 100 gives 1.0 and 400 gives 4.0.
        float x = (float)(renderParms.Width * value / 100f) / (float)renderParms.Width;
        float y = (float)(renderParms.Height * value2 / 100f) / (float)renderParms.Height;
        float num = (float)renderParms.DiagLen;
        int millisecondsSinceLastRender = GetMillisecondsSinceLastRender(renderParms.Time);
        // The order matters: move to the anchor plus offset, rotate, scale, then move back. This
        // makes rotation and scaling pivot on the anchor point instead of the top-left corner.
        sKCanvas.Translate((float)renderParms.Width * anchor.OriginX + dx, (float)renderParms.Height * anchor.OriginY + dy);
        sKCanvas.RotateDegrees(valueF);
        sKCanvas.Scale(x, y);
        sKCanvas.Translate(0f - (float)renderParms.Width * anchor.OriginX, 0f - (float)renderParms.Height * anchor.OriginY);
        foreach (SketchGroup groupNode in sketch.GroupNodes)
        {
            if (groupNode.Nodes.Count == 0)
            {
                continue;
            }
            float timeRatio = (float)groupNode.Progress.GetValue01(renderParms.Time);
            List<SKPath> list = GetPaths(groupNode, timeRatio, renderParms).ToList();
            List<SKPath> list2 = ApplyChase(list, groupNode.Chase.Value, (float)groupNode.ChaseLength.GetValue01(renderParms.Time), timeRatio).ToList();
            using SKPaint sKPaint = new SKPaint();
            sKPaint.Style = ((!groupNode.IsFill.Value) ? SKPaintStyle.Stroke : SKPaintStyle.Fill);
            sKPaint.IsAntialias = true;
            float num2 = (float)groupNode.StrokeWidth.GetValue01(renderParms.Time);
            // At 0 the stroke is 1 px wide, and at 1 it is half the diagonal. Values in between
            // blend linearly.
            sKPaint.StrokeWidth = 1f - num2 + num2 * num * 0.5f;
            sKPaint.StrokeCap = groupNode.LineCap.Value;
            // The miter limit scales with the diagonal so the same setting looks alike on any
            // display size.
            sKPaint.StrokeMiter = num * 0.25f * (float)groupNode.MiterLimit.GetValue01(renderParms.Time);
            sKPaint.StrokeJoin = ((groupNode.LineCap.Value == SKStrokeCap.Round) ? SKStrokeJoin.Round : SKStrokeJoin.Miter);
            int value3 = groupNode.Blur.GetValue(renderParms.Time);
            if (value3 > 0)
            {
                // Blur is relative to the diagonal. For example, a diagonal of 1000 and a blur of
                // 10 gives a sigma of 5.
                sKPaint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, num * (float)value3 * 0.0005f);
            }
            float num3 = num * (float)groupNode.DashOn.GetValue01(renderParms.Time);
            float num4 = num * (float)groupNode.DashOff.GetValue01(renderParms.Time);
            float num5 = num3 + num4;
            float num6 = 0f;
            float num7 = 0f;
            // Dashing applies only to strokes with a non-zero period. Each active colour then gets
            // its own dash, interleaved with the others.
            bool flag = sKPaint.Style == SKPaintStyle.Stroke && num5 > 0f;
            // With no dashing, the loop runs once and the shader or the first colour paints the
            // whole path.
            int num8 = ((!flag) ? 1 : groupNode.Colors.ActiveColorCount);
            // One full cycle holds one on/off period per colour. For example, on 10, off 5 and 3
            // colours give a period of 15 and a cycle of 45.
            float num9 = num5 * (float)num8;
            if (flag)
            {
                // DashState is kept as a fraction of the full cycle, so only its fractional part
                // matters. The result is the phase in pixels.
                num6 = groupNode.DashState % 1f * num9;
                num7 = num5;
                // Each colour's gap is widened to cover the other colours' periods. With the
                // numbers above, the gap becomes 5 + 2 * 15 = 35, and the pattern still repeats
                // every 45.
                num4 += (float)(num8 - 1) * num5;
            }
            for (int i = 0; i < num8; i++)
            {
                if (flag)
                {
                    sKPaint.PathEffect = SKPathEffect.CreateDash(new float[2] { num3, num4 }, num6);
                }
                SKColor color = groupNode.Colors.GetColor(i, (double)timeRatio);
                foreach (SKPath item in list2)
                {
                    using SKShader? sKShader = CreateShader(item, groupNode, timeRatio);
                    if (sKShader == null)
                    {
                        sKPaint.Color = color;
                    }
                    else
                    {
                        sKPaint.Shader = sKShader;
                    }
                    sKCanvas.DrawPath(item, sKPaint);
                }
                // Each colour is shifted by one period, so colour phases run 0, 15, 30 and fill
                // the other colours' gaps.
                num6 += num7;
            }
            // Union drops duplicates, so a path that appears in both lists is disposed only once.
            foreach (SKPath item2 in list.Union(list2))
            {
                ((SKNativeObject)item2).Dispose();
            }
            if (num9 > 0f)
            {
                // The speed is divided by the cycle length, so the visible pixel speed does not
                // change with the number of colours or dash sizes. It is also scaled by the
                // elapsed milliseconds, so motion stays steady when frames are dropped or delayed.
                float num10 = groupNode.DashSpeed.GetValue(renderParms.Time) / 50f * 2f / num9 * (num / 50f) * ((float)millisecondsSinceLastRender / 50f);
                // Subtracting here makes the dashes move along the path when the speed is
                // positive. State persists across frames until ResetStateInner clears it.
                groupNode.DashState -= num10;
            }
        }
        return buffer;
    }

    private static IEnumerable<SKPath> GetPaths(SketchGroup groupNode, float timeRatio, IRenderParms renderParms)
    {
        switch (groupNode.Combine.Value)
        {
            case SketchGroup.CombineMode.None:
                {
                    foreach (SketchPath path2 in groupNode.Paths)
                    {
                        SKPath graphicsPath = path2.GetGraphicsPath(renderParms.Width, renderParms.Height);
                        if (graphicsPath != null)
                        {
                            yield return graphicsPath;
                        }
                    }
                    break;
                }
            case SketchGroup.CombineMode.Morph:
                {
                    List<SketchPath> list = groupNode.Paths.ToList();
                    // The progress is spread across the gaps between consecutive paths. For
                    // example, 3 paths and a ratio of 0.6 give 1.2, which morphs path 1 toward
                    // path 2 at t = 0.2.
                    float num = timeRatio * (float)(list.Count - 1);
                    int morphPathIndex1 = (int)num;
                    int morphPathIndex2 = morphPathIndex1 + 1;
                    List<SKPoint> pts = list[morphPathIndex1].GetFlattenedPoints(renderParms.Width, renderParms.Height);
                    // When the ratio reaches 1, the first index is the last path and there is
                    // nothing to morph toward, so null is passed with t = 0.
                    List<SKPoint>? pts2 = ((morphPathIndex2 >= list.Count) ? null : list[morphPathIndex2].GetFlattenedPoints(renderParms.Width, renderParms.Height));
                    float t = num - (float)morphPathIndex1;
                    SKPath graphicsPath2 = SKPathInterpolation.Interpolate(pts, pts2, t, false);
                    yield return graphicsPath2;
                    break;
                }
            case SketchGroup.CombineMode.Append:
                {
                    // All paths are merged into one, so chase trimming and gradients treat the
                    // group as a single shape.
                    SKPath sKPath = new SKPath();
                    foreach (SketchPath path in groupNode.Paths)
                    {
                        using SKPath graphicsPath3 = path.GetGraphicsPath(renderParms.Width, renderParms.Height);
                        if (graphicsPath3 != null)
                        {
                            sKPath.AddPath(graphicsPath3);
                        }
                    }
                    yield return sKPath;
                    break;
                }
        }
    }

    private static IEnumerable<SKPath> ApplyChase(IEnumerable<SKPath> paths, SketchGroup.ChaseType chaseType, float chaseLength, float timeRatio)
    {
        using SKPaint sKPaint = new SKPaint();
        switch (chaseType)
        {
            case SketchGroup.ChaseType.Fill_Start_to_End:
                // With no chase type set, no path effect is added and the paths come back as
                // untrimmed copies.
                sKPaint.PathEffect = SKPathEffect.CreateTrim(Math.Max(timeRatio - chaseLength, 0f), timeRatio);
                break;
            case SketchGroup.ChaseType.Fill_End_to_Start:
                sKPaint.PathEffect = SKPathEffect.CreateTrim(1f - timeRatio, 1f - Math.Max(timeRatio - chaseLength, 0f));
                break;
            case SketchGroup.ChaseType.Fill_Inside_Out:
                {
                    float num11 = timeRatio / 2f;
                    float num12 = 0.5f - num11;
                    float num13 = 0.5f + num11;
                    float num14 = chaseLength / 2f;
                    // Two trims grow outward from the midpoint. Clamping at 0.5 keeps each
                    // trailing edge on its own half.
                    sKPaint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(num12, Math.Min(0.5f, num12 + num14)), SKPathEffect.CreateTrim(Math.Max(0.5f, num13 - num14), num13));
                    break;
                }
            case SketchGroup.ChaseType.Fill_Outside_In:
                {
                    float num = timeRatio / 2f;
                    float num2 = 1f - num;
                    float num3 = chaseLength / 2f;
                    sKPaint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(num - num3, num), SKPathEffect.CreateTrim(num2, num2 + num3));
                    break;
                }
            case SketchGroup.ChaseType.Chase_Start_to_End:
                // The window of length chaseLength runs from [-L, 0] at ratio 0 to [1, 1+L] at
                // ratio 1. It therefore enters and leaves the path completely.
                sKPaint.PathEffect = SKPathEffect.CreateTrim(timeRatio + chaseLength * (timeRatio - 1f), timeRatio * (1f + chaseLength));
                break;
            case SketchGroup.ChaseType.Chase_End_to_Start:
                {
                    float num10 = 1f + chaseLength;
                    // This mirrors Chase_Start_to_End. The window starts past the end, at [1,
                    // 1+L], and finishes before the start.
                    sKPaint.PathEffect = SKPathEffect.CreateTrim(1f - timeRatio * num10, num10 * (1f - timeRatio));
                    break;
                }
            case SketchGroup.ChaseType.Chase_Inside_Out:
                {
                    float num7 = chaseLength / 2f;
                    float num8 = 0.5f + num7;
                    // Each half covers a half-length window, clamped at 0.5 so one half never
                    // reaches into the other half.
                    sKPaint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(0.5f - timeRatio * num8, Math.Min(0.5f, (1f - timeRatio) * num8)), SKPathEffect.CreateTrim(Math.Max(0.5f, 1f - (1f - timeRatio) * num8), 0.5f + timeRatio * num8));
                    break;
                }
            case SketchGroup.ChaseType.Chase_Outside_In:
                {
                    float num4 = chaseLength / 2f;
                    float num5 = 0.5f + num4;
                    sKPaint.PathEffect = SKPathEffect.CreateSum(SKPathEffect.CreateTrim(0.5f - (1f - timeRatio) * num5, Math.Min(0.5f, timeRatio * num5)), SKPathEffect.CreateTrim(Math.Max(0.5f, 1f - timeRatio * num5), 0.5f + (1f - timeRatio) * num5));
                    break;
                }
        }
        foreach (SKPath path in paths)
        {
            SKPath result = new SKPath();
            // The paint keeps its default fill style, so GetFillPath returns the trimmed geometry
            // itself, not a stroke outline. Every result is a new path that the caller disposes.
            sKPaint.GetFillPath(path, result);
            yield return result;
        }
    }

    private static SKShader? CreateLinearGradient(SKPath path, SKColor[] gradientColors, SKShaderTileMode tileMode)
    {
        using SKPathMeasure sKPathMeasure = new SKPathMeasure(path, false, 1f);
        SKPoint sKPoint = path.Points[0];
        SKPoint sKPoint2 = path.LastPoint;
        if (sKPathMeasure.IsClosed || sKPoint2 == sKPoint)
        {
            // A closed path ends where it starts, so the point halfway along the outline is used
            // as the gradient end instead.
            sKPoint2 = sKPathMeasure.GetPosition(sKPathMeasure.Length / 2f);
        }
        if (tileMode == SKShaderTileMode.Mirror)
        {
            // In Mirror mode the gradient reaches its last colour at the midpoint and reflects
            // back by the far end.
            sKPoint2 = new SKPoint((sKPoint.X + sKPoint2.X) / 2f, (sKPoint.Y + sKPoint2.Y) / 2f);
        }
        return SKShader.CreateLinearGradient(sKPoint, sKPoint2, gradientColors, tileMode);
    }

    private static SKShader? CreateRadialGradient(SKPath path, SKColor[] gradientColors, SKShaderTileMode tileMode)
    {
        SKPoint center = MidPt(path.TightBounds);
        // This is a small minimum so the radius is never zero for a degenerate path.
        float num = 0.0001f;
        using (SKPath.RawIterator rawIterator = path.CreateRawIterator())
        {
            SKPoint[] array = new SKPoint[4];
            SKPathVerb sKPathVerb;
            while ((sKPathVerb = rawIterator.Next(array)) != SKPathVerb.Done)
            {
                int num2 = -1;
                switch (sKPathVerb)
                {
                    case SKPathVerb.Move:
                        num2 = 0;
                        break;
                    case SKPathVerb.Line:
                        num2 = 1;
                        break;
                    case SKPathVerb.Quad:
                        num2 = 2;
                        break;
                    case SKPathVerb.Cubic:
                        num2 = 3;
                        break;
                }
                if (num2 >= 0)
                {
                    // For each verb, the index points at its final point, so the radius reaches
                    // the farthest end point or control point.
                    num = Math.Max(num, SKPoint.Distance(center, array[num2]));
                }
            }
        }
        if (tileMode == SKShaderTileMode.Mirror)
        {
            num /= 2f;
        }
        return SKShader.CreateRadialGradient(center, num, gradientColors, tileMode);
    }

    private static SKShader? CreateShader(SKPath path, SketchGroup group, double timeRatio)
    {
        int activeColorCount = group.Colors.ActiveColorCount;
        // With one colour or a single point there is no gradient, and the caller paints a solid
        // colour instead.
        if (activeColorCount <= 1 || path.PointCount <= 1)
        {
            return null;
        }
        SKColor[] array = new SKColor[activeColorCount];
        for (int i = 0; i < activeColorCount; i++)
        {
            array[i] = group.Colors.GetColor(i, timeRatio);
        }
        switch (group.Pattern.Value)
        {
            case SketchGroup.ColorPattern.Radial:
                return CreateRadialGradient(path, array, SKShaderTileMode.Clamp);
            case SketchGroup.ColorPattern.Radial_Mirror:
                return CreateRadialGradient(path, array, SKShaderTileMode.Mirror);
            case SketchGroup.ColorPattern.Linear:
                return CreateLinearGradient(path, array, SKShaderTileMode.Clamp);
            case SketchGroup.ColorPattern.Linear_Mirror:
                return CreateLinearGradient(path, array, SKShaderTileMode.Mirror);
            case SketchGroup.ColorPattern.Sweep:
                {
                    SKPoint sKPoint = MidPt(path.TightBounds);
                    SKPoint sKPoint2 = path.Points[0];
                    if (array.Length > 1 && sKPoint != sKPoint2)
                    {
                        // Atan2 is given (dx, -dy), so the angle is measured clockwise from
                        // straight up, in degrees within 0..360.
                        float num = (float)(Math.Atan2(sKPoint2.X - sKPoint.X, sKPoint.Y - sKPoint2.Y) / Math.PI * 180.0);
                        if (num < 0f)
                        {
                            num += 360f;
                        }
                        SKColor[] array2 = new SKColor[19];
                        // This rotates the 18 blended colours so the sequence starts near the
                        // direction of the path's first point. Each slot spans 20 degrees.
                        int num2 = Convert.ToInt32(((double)num + 270.0) / 20.0) % 18;
                        for (int j = 0; j < 18; j++)
                        {
                            // The colour list is sampled evenly around the circle. For example,
                            // with 3 colours, j = 6 gives exactly colour 1 and j = 3 gives halfway
                            // between colours 0 and 1.
                            double num3 = (double)j / 18.0 * (double)array.Length;
                            int num4 = (int)num3;
                            double percentage = num3 - (double)num4;
                            SKColor color = array[num4];
                            SKColor color2 = array[(num4 + 1) % array.Length];
                            array2[(num2 + j) % 18] = ColorUtils.Get2ColorBlend(color, color2, percentage);
                        }
                        // The 19th entry repeats the first so the sweep has no seam where 360
                        // degrees meets 0.
                        array2[array2.Length - 1] = array2[0];
                        return SKShader.CreateSweepGradient(sKPoint, array2);
                    }
                    return SKShader.CreateSweepGradient(sKPoint, array);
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
        String2Parms("GSVG%201 Append 0 0 0 0 R0R100R1.00R2.00R0.00 0 None FFFFFFFF-1;FFFFBF00-1;FF0000FF-0 0 True 100 Linear Butt~PPath%201 Mix  M 0.4792 0.7458 L 0.6042 0.7872 0.8238 0.5454 C 0.7771 0.4281 0.633 0.353 0.4847 0.4164 L 0.4792 0.7458~GSVG%202 Append 0 0 0 0 R0R100R1.00R2.00R0.00 0 None FF000000-0;FFFF1B00-1;FF0000FF-0 0 True 100 None Butt~PPath%201 Mix  M 0.4791 0.8743 L 0.5242 0.8859 0.6042 0.7926 C 0.5928 0.7535 0.5208 0.7096 0.4821 0.7486 L 0.4791 0.8743~GSVG%203 Append 0 0 0 0 R0R100R1.00R2.00R0.00 0 None FFF3FF49-1;FFFFA01E-1 0 True 100 Linear Butt~PPath%201 Mix  M 0.4788 0.4374 C 0.5675 0.3547 0.7683 0.3965 0.8238 0.5542 L 0.9375 0.2535 C 0.8333 0.2535 0.9167 0.004743 0.6458 0.004743 L 0.4788 0.4374~GSVG%204 Append 7 0 0 0 R0R100R1.00R2.00R0.00 0 None FF5A5A5A-1;FFFF1B00-1;FF0000FF-0 0 False 100 Linear Round~PPath%201 Mix  M 0.0625 0.0622 C 0.4291 0.01508 0.193 0.2744 0.1461 0.3441 -0.07673 0.6772 0.1793 0.4354 0.3043 0.4768 0.3833 0.5031 0.3462 0.6097 0.3251 0.6682 0.303 0.7296 0.2946 0.8148 0.3251 0.8755 0.3668 0.9584 0.4741 0.9792 0.5335 0.9792 0.596 0.9792 0.6823 0.9572 0.7418 0.9081 0.8059 0.8552 0.8579 0.7713 0.8668 0.7328~GSVG%205 Append 1 0 0 0 R0R100R1.00R2.00R0.00 0 None FF000000-1 0 False 100 None Round~PPath%201 Mix  M 0.9375 0.2743 L 0.8238 0.5542 0.8238 0.5542 0.5491 0.8452 C 0.4792 0.917 0.4792 0.8962 0.4793 0.8178 L 0.4788 0.4374 0.6458 0.02548~GSVG%206 Append 1 0 0 0 R0R100R1.00R2.00R0.00 0 None FF000000-1;00000000-1 0 False 100 Linear Round~PPath%201 Mix  M 0.8238 0.5542 C 0.8012 0.5124 0.7787 0.4705 0.7561 0.4287 0.7122 0.4127 0.6682 0.3967 0.6243 0.3807 0.5743 0.3928 0.5244 0.405 0.4744 0.4171~GSVG%207 Append 1 0 0 0 R0R100R1.00R2.00R0.00 0 None FFFFFFFF-1 0 False 100 None Round~PPath%201 Mix  M 0.628 0.3282 L 0.7322 0.07939,100,100,0,0,0,FFFF".Split(','));
    }

    public override void ResetParms()
    {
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
        foreach (SketchGroup item in sketch.Model.Root.Nodes.OfType<SketchGroup>())
        {
            // This clears the accumulated dash offset so playback restarts with dashes at phase 0.
            item.DashState = 0f;
        }
    }
}
