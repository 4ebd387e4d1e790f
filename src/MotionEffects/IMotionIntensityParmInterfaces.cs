/*
 * Defines shapes that draw onto a SkiaSharp canvas, and editable sketch items made of sketch paths
 * that can be moved, scaled, rotated, flipped and measured.
 */
namespace ZenriVel.Sequence.MotionEffects;

public interface IDrawShape
{
    void DrawOutline(SkiaSharp.SKCanvas canvas, SkiaSharp.SKColor color, bool antiAlias = true);
    void FillInnerOuter(SkiaSharp.SKCanvas canvas, SkiaSharp.SKColor innerColor, SkiaSharp.SKColor outerColor, bool antiAlias = true);
    void FillInnerMiddleOuter(SkiaSharp.SKCanvas canvas, SkiaSharp.SKColor innerColor, SkiaSharp.SKColor middleColor, SkiaSharp.SKColor outerColor, bool antiAlias = true);
    void DrawSingleColor(SkiaSharp.SKCanvas canvas, SingleColorDrawStyle drawStyle, SkiaSharp.SKColor color);
    /// <summary>
    /// Turns the shape into sketch paths, the same path type that ISketchItem exposes.
    /// </summary>
    SketchPath[] CreateSketchPaths();
}

public interface ISketchItem
{
    string Name { get; set; }

    IEnumerable<SketchPath> Paths { get; }

    void Translate(float dx, float dy);
    void Scale(float ratioX, float ratioY);
    /// <summary>
    /// Rotation is given as a change in radians, not as an absolute angle.
    /// </summary>
    void Rotate(double deltaRadians);
    void FlipHorizontal(float x);
    void FlipVertical(float y);
    SkiaSharp.SKRect GetBounds(bool includeControlPoints);
}
