/*
 * Draws HTML and simple shapes with SkiaSharp. RenderHtmlToImage measures the HTML on a 1×1
 * scratch canvas, sizes a bitmap to the rounded-up result, and then paints the HTML into it
 * through SKGraphicsAdapterAntiAlias, whose text drawing honors the anti-alias flag and centers
 * glyphs vertically in their line box. DrawArc and DrawBall draw a ring segment or a ball in a
 * unit space centered on the origin, where the outer circle has radius 0.5 and innerRadius is the
 * diameter of the inner circle.
 */
using HtmlRendererCore.Skia.Utilities;
using SkiaSharp;
using TheArtOfDev.HtmlRenderer.Adapters;
using TheArtOfDev.HtmlRenderer.Adapters.Entities;
using TheArtOfDev.HtmlRenderer.Core;

namespace ZenriVel.Sequence.MotionEffects;

internal static class EffectUtils
{
    internal static SKSizeI Size(this SKBitmap bitmap)
    {
        return new SKSizeI { Width = bitmap.Width, Height = bitmap.Height };
    }
    /// <summary>
    /// The returned bitmap is created here and not disposed, so the caller owns it.
    /// </summary>
    internal static SKBitmap RenderHtmlToImage(string html, int maxWidth = 0, int maxHeight = 0, bool antiAlias = true, CssData? cssData = null)
    {
        if (string.IsNullOrEmpty(html))
        {
            // return an empty image to indicate failure
            return new SKBitmap(0, 0);
        }

        // Async and late image loading are turned off so that every image is present when
        // PerformPaint runs.
        using var htmlContainer = new HtmlContainerInt(HtmlRendererCore.Skia.Adapters.SKCanvasAdapter.Instance) { AvoidAsyncImagesLoading = true, AvoidImagesLateLoading = true };
        htmlContainer.SetHtml(html, cssData);
        var finalSize = MeasureHtmlByRestrictions(htmlContainer, SKSize.Empty, new SKSize(maxWidth, maxHeight), antiAlias);

        htmlContainer.MaxSize = finalSize;
        // The size is rounded up so the bitmap never cuts off a fractional last pixel.
        var image = new SKBitmap((int)Math.Ceiling(finalSize.Width), (int)Math.Ceiling(finalSize.Height));
        htmlContainer.PageSize = new RSize(image.Width, image.Height);
        using var canvas = new SKCanvas(image);
        using var adapter = new SKGraphicsAdapterAntiAlias(canvas, antiAlias);
        htmlContainer.PerformPaint(adapter);

        return image;
    }

    private static RSize MeasureHtmlByRestrictions(HtmlContainerInt htmlContainer, SKSize minSize, SKSize maxSize, bool antiAlias)
    {
        // A 1×1 canvas is enough, because it only supplies font metrics for layout, and nothing
        // drawn on it is kept.
        using var bitmap = new SKBitmap(1, 1);
        using var canvas = new SKCanvas(bitmap);
        using var g = new SKGraphicsAdapterAntiAlias(canvas, antiAlias);
        RSize actualSize = HtmlRendererUtils.MeasureHtmlByRestrictions(g, htmlContainer, minSize.Convert(), maxSize.Convert());
        // The measured size is rounded up to whole pixels, so the bitmap size and the layout size
        // agree without clipping.
        return new RSize(Math.Ceiling(actualSize.Width), Math.Ceiling(actualSize.Height));
    }

    /// <summary>
    /// Builds an annular sector from armAngle across armWidthRadians: the outer arc on the circle
    /// of diameter 1, and the inner arc on a circle of diameter innerRadius.
    /// </summary>
    internal static void DrawArc(SKCanvas canvas, SKPaint? paint, double armAngle,
            double armWidthRadians, float innerRadius, SKColor[]? twoColors)
    {
        // Skia takes degrees, e.g. armAngle π/2 with width π/6 gives a start of 90° and a sweep of
        // 30°.
        var startAngle = Convert.ToSingle(armAngle / Math.PI * 180.0);
        var sweepAngle = Convert.ToSingle(armWidthRadians / Math.PI * 180.0);

        using var path = new SKPath();
        // The outer arc is traced backwards from the end angle, so the ArcTo forwards along the
        // inner circle joins its start and Close joins the two ends into one closed outline.
        path.AddArc(SKRect.Create(-0.5f, -0.5f, 1, 1), startAngle + sweepAngle, -sweepAngle);
        float innerRadiusDiameter = -innerRadius / 2.0f;
        path.ArcTo(SKRect.Create(innerRadiusDiameter, innerRadiusDiameter, innerRadius, innerRadius), startAngle, sweepAngle, false);
        path.Close();

        // A given paint wins; otherwise twoColors must hold at least two entries, with [1] as the
        // fill and [0] passed to FillInnerOuterPath.
        if (paint != null)
        {
            canvas.DrawPath(path, paint);
            return;
        }

        if (twoColors == null)
        {
            return;
        }

        using var p = new SKPaint();
        p.Color = twoColors[1];
        p.Style = SKPaintStyle.Fill;
        p.IsAntialias = true;
        canvas.DrawPath(path, p);
        GeomUtilities.FillInnerOuterPath(canvas, path, twoColors[0], SKColor.Empty, true);
    }

    internal static void DrawBall(SKCanvas canvas, SKPaint? paint, double armAngle,
            float innerRadius, SKColor[]? twoColors)
    {
        // The center sits midway between the inner radius (innerRadius / 2) and the outer radius
        // 0.5, and the radius is half that gap, so the ball touches both circles, e.g. innerRadius
        // 0.5 gives center distance 0.375 and radius 0.125.
        var radius = (1 + innerRadius) / 4f;
        var center = new SKPoint(Convert.ToSingle(radius * Math.Cos(armAngle)),
            Convert.ToSingle(radius * Math.Sin(armAngle)));
        var circleRadius = (1 - innerRadius) / 4f;

        if (paint != null)
        {
            canvas.DrawCircle(center, circleRadius, paint);
            return;
        }

        if (twoColors == null)
        {
            return;
        }

        // The radial gradient runs from the first color at the center to the last color at the
        // edge.
        using var shader = SKShader.CreateRadialGradient(center, circleRadius, twoColors, SKShaderTileMode.Clamp);
        using var p = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Shader = shader
        };
        canvas.DrawCircle(center, circleRadius, p);
    }
}

internal class SKGraphicsAdapterAntiAlias : HtmlRendererCore.Skia.Adapters.SKGraphicsAdapter
{
    public SKGraphicsAdapterAntiAlias(SKCanvas canvas, bool isAntiAlias)
        : base(canvas)
    {
        IsAntiAlias = isAntiAlias;
        Canvas = canvas;
    }

    public bool IsAntiAlias { get; }

    public SKCanvas Canvas { get; }

    public override void DrawString(string str, IRFont font, RColor color, RPoint point, RSize size, bool rtl)
    {
        var skfont = (HtmlRendererCore.Skia.Adapters.SKPaintAdapter)font;
        var paint = skfont.Paint;
        var brash = (HtmlRendererCore.Skia.Adapters.SKPaintAdapter)_adapter.GetSolidBrush(color);
        // The font's own paint takes the brush's color or shader; other brush types leave it as it
        // was.
        switch (brash.GetBrushType)
        {
            case HtmlRendererCore.Skia.Adapters.SKPaintAdapter.BrushType.Color:
                paint.Color = (SKColor)brash.Brush;
                break;
            case HtmlRendererCore.Skia.Adapters.SKPaintAdapter.BrushType.LinearGradient:
            case HtmlRendererCore.Skia.Adapters.SKPaintAdapter.BrushType.RadialGradient:
                paint.Shader = (SKShader)brash.Brush;
                break;
        }

        paint.IsAntialias = IsAntiAlias;

        // Skia's ascent is negative, so this shifts the baseline to center the glyph box, e.g.
        // ascent −12, descent 4 and FontHeight 16 give 8 − 4 = 4, so the baseline lands at Y + 8 +
        // 4 = Y + 12.
        float lineHeightToAdd = ((paint.FontMetrics.Descent - paint.FontMetrics.Ascent) / 2) - paint.FontMetrics.Descent;
        double fixedPointYOffsetForLineHeight = point.Y + skfont.FontHeight / 2.0 + lineHeightToAdd;

        Canvas.DrawText(str, Convert.ToSingle(point.X), Convert.ToSingle(fixedPointYOffsetForLineHeight), paint);
    }
}
