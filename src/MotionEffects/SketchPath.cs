using System.Diagnostics.CodeAnalysis;
using ZenriVel.DotNetShared.TreeViewAdvModel;

namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// One path of a sketch, in 0..1 units of the canvas. Its text form is the URI-escaped name, the
/// sketch mode, a third field kept as it was read, then SVG path data.
/// </summary>
public class SketchPath : Node
{
    private readonly SKPath unitPath;

    private SketchPath(string name, SketchMode mode, string tag, string data, SKPath unitPath)
    {
        Name = name;
        Mode = mode;
        Tag = tag;
        Data = data;
        this.unitPath = unitPath;
    }

    public string Name { get; }

    public SketchMode Mode { get; }

    public string Tag { get; }

    public string Data { get; }

    /// <summary>
    /// False when a field is missing, the mode is unknown or the path data does not parse.
    /// </summary>
    public static bool TryParse(string text, [NotNullWhen(true)] out SketchPath? path)
    {
        path = null;
        var fields = text.Split(' ', 4);
        if (fields.Length < 4 || !Enum.TryParse<SketchMode>(fields[1], out var mode))
        {
            return false;
        }

        var unitPath = SKPath.ParseSvgPathData(fields[3]);
        if (unitPath == null)
        {
            return false;
        }

        path = new SketchPath(Uri.UnescapeDataString(fields[0]), mode, fields[2], fields[3], unitPath);
        return true;
    }

    public override string ToString() => string.Join(' ', Uri.EscapeDataString(Name), Mode, Tag, Data);

    /// <summary>
    /// The path scaled to a canvas of this size; the caller disposes it.
    /// </summary>
    public SKPath GetGraphicsPath(int width, int height)
    {
        var path = new SKPath(unitPath);
        path.Transform(SKMatrix.CreateScale(width, height));
        return path;
    }

    /// <summary>
    /// Points one pixel apart along the scaled path, each contour's end included.
    /// </summary>
    public List<SKPoint> GetFlattenedPoints(int width, int height)
    {
        using var path = GetGraphicsPath(width, height);
        using var measure = new SKPathMeasure(path);
        var points = new List<SKPoint>();
        do
        {
            for (var distance = 0f; distance < measure.Length; distance++)
            {
                points.Add(measure.GetPosition(distance));
            }

            if (measure.Length > 0)
            {
                points.Add(measure.GetPosition(measure.Length));
            }
        }
        while (measure.NextContour());

        return points;
    }
}

public static class SKPathInterpolation
{
    /// <summary>
    /// The path t of the way from the first points to the second, the shorter list resampled to
    /// the longer; with no second list, the first points as they are.
    /// </summary>
    public static SKPath Interpolate(List<SKPoint> points1, List<SKPoint>? points2, float t, bool closed)
    {
        var path = new SKPath();
        var target = points2 is { Count: > 0 } ? points2 : points1;
        var count = Math.Max(points1.Count, target.Count);
        for (var i = 0; i < count && points1.Count > 0; i++)
        {
            var from = Resample(points1, i, count);
            var to = Resample(target, i, count);
            var point = new SKPoint(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t);
            if (i == 0)
            {
                path.MoveTo(point);
            }
            else
            {
                path.LineTo(point);
            }
        }

        if (closed)
        {
            path.Close();
        }

        return path;
    }

    /// <summary>
    /// Point i of count spread evenly along the list, between its points.
    /// </summary>
    private static SKPoint Resample(List<SKPoint> points, int i, int count)
    {
        if (points.Count == 1 || count == 1)
        {
            return points[0];
        }

        var position = (float)i * (points.Count - 1) / (count - 1);
        var index = Math.Min((int)position, points.Count - 2);
        var fraction = position - index;
        return new SKPoint(points[index].X + (points[index + 1].X - points[index].X) * fraction, points[index].Y + (points[index + 1].Y - points[index].Y) * fraction);
    }
}
