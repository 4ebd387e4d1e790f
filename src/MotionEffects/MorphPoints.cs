/*
 * Describes a morph as two line segments, A–B and C–D, on a 0–100 integer grid; the four presets
 * place these as opposite edges.
 */
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

public readonly struct MorphPoints
{
    public MorphPoints(SKPointI pointA, SKPointI pointB, SKPointI pointC, SKPointI pointD)
    {
        Line1A = pointA;
        Line1B = pointB;
        Line2C = pointC;
        Line2D = pointD;
    }

    public SKPointI Line1A { get; }

    public SKPointI Line1B { get; }

    public SKPointI Line2C { get; }

    public SKPointI Line2D { get; }

    public static readonly MorphPoints LeftToRight = new (new SKPointI(0, 0), new SKPointI(0, 100), new SKPointI(100, 0), new SKPointI(100, 100));
    public static readonly MorphPoints RightToLeft = new (new SKPointI(100, 0), new SKPointI(100, 100), new SKPointI(0, 0), new SKPointI(0, 100));
    public static readonly MorphPoints TopToBottom = new (new SKPointI(0, 0), new SKPointI(100, 0), new SKPointI(0, 100), new SKPointI(100, 100));
    public static readonly MorphPoints BottomToTop = new (new SKPointI(0, 100), new SKPointI(100, 100), new SKPointI(0, 0), new SKPointI(100, 0));
}
