/*
 * Wraps a System.Drawing bitmap at 96 DPI as a render target, reads its pixels with the y axis
 * flipped as premultiplied colors, and builds GDI+ ColorBlend gradients from render parameters.
 * CheckSize keeps one buffer across frames: it reuses and clears it when the size matches, and
 * otherwise disposes it and creates a new one. GetColorBlend spreads the parameter colors over a
 * clamped start–end range with black stops outside it. GetColorBlendDoughnut peaks one color at
 * the range midpoint and can fade either end to transparent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

using PointF = System.Drawing.PointF;
using SKColor = SkiaSharp.SKColor;
using SKPoint = SkiaSharp.SKPoint;


namespace ZenriVel.Sequence.MotionEffects;

class RenderBitmap : IRenderResult
{
    /// <summary>
    /// Owned by this instance and released in Dispose.
    /// </summary>
    private readonly Bitmap _bitmap;

    #region Constructors

    public RenderBitmap(int width, int height)
    {
        this._bitmap = new(width, height);
        // Fixes the resolution at 96 DPI whatever the default is.
        this._bitmap.SetResolution(96, 96);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Native Bitmap
    /// </summary>
    public Bitmap Bitmap => this._bitmap;

    /// <summary>
    /// Width of the Bitmap
    /// </summary>
    public int Width => this._bitmap.Width;

    /// <summary>
    /// Height of the Bitmap
    /// </summary>
    public int Height => this._bitmap.Height;

    #endregion

    #region Public Methods

    /// <summary>
    /// Recreates the bitmap when its size differs from the render size, otherwise clears it
    /// </summary>
    public static void CheckSize(IRenderParms renderParms, [NotNull] ref RenderBitmap? buffer)
    {
        // A null or wrongly sized buffer is replaced through the ref parameter, so the caller's
        // variable always ends up non-null.
        if (buffer == null ||
            buffer.Bitmap.Width != renderParms.Width || buffer.Bitmap.Height != renderParms.Height)
        {
            // The old bitmap is disposed before it is replaced; the null-conditional call covers
            // the first use, when there is no buffer yet.
            buffer?.Dispose();
            buffer = new RenderBitmap(renderParms.Width, renderParms.Height);
        }
        else
        {
            // When the size matches, the buffer is reused and cleared to transparent so no pixels
            // remain from the previous frame.
            buffer.Clear();
        }
    }

    public PreMultColor GetPreMultColor(int x, int y)
    {
        // Coordinates outside the bitmap return Transparent instead of reaching GetPixel.
        if (x >= 0 && x < this.Bitmap.Width && y >= 0 && y < this.Bitmap.Height)
        {
            // Rows are counted from the bottom, so with a height of 100, y = 0 reads row 99.
            var flipY = this.Bitmap.Height - y - 1;
            var color = this.Bitmap.GetPixel(x, flipY);

            return PreMultColor.FromStdColor(color.A, color.R, color.G, color.B);
        }
        else
        {
            return PreMultColor.Transparent;
        }
    }

    public void Dispose()
    {
        this.Bitmap.Dispose();
    }

    /// <summary>
    /// Clears (with transparent color) the bitmap 
    /// </summary>
    public void Clear()
    {
        using var canvas = Graphics.FromImage(this.Bitmap);
        canvas.Clear(Color.Transparent);
    }
    #endregion

    #region Static Methods

    internal static ColorBlend GetColorBlend(IRenderParms renderParms, float startPosition, float endPosition,
        bool reverse)
    {
        // Worked example: start 0.5 and end 0.3 give end = 0.501, then start = 0.5, which keeps
        // end above start.
        endPosition = Math.Min(1, Math.Max(startPosition + 0.001f, endPosition)); // between 0.001f and 1.0f
        startPosition = Math.Max(0, Math.Min(endPosition - 0.001f, startPosition)); // between 0.0f and endPosition - 0.001f

        var colors = new List<Color>();
        var positions = new List<float>();

        // Leading black stops are added only past 0.002; otherwise start snaps to 0 and the first
        // color begins at 0.
        if (startPosition > 0.002f)
        {
            // start transparent
            colors.Add(Color.Black);
            positions.Add(0);

            colors.Add(Color.Black);
            positions.Add(startPosition - 0.001f);
        }
        else
        {
            // start right away, no leading black
            startPosition = 0;
        }

        var size = endPosition - startPosition;
        // At least two colors are used, so the divisor below is never zero.
        var colorCount = Math.Max(2, renderParms.ColorCount);

        // Example: start 0.2, end 0.8 and 3 colors give inc 0.3 and stops at 0.2, 0.5 and 0.8.
        var inc = size / (colorCount - 1);

        // first position is " - 0.001" and last position is " + 0.001" to set up a hard edge between
        // the transparency and first/last color
        for (int i = 0; i < colorCount; i++)
        {
            positions.Add(startPosition);

            startPosition += inc;

            // When reverse is set, colors are read from the end of the list.
            var color = renderParms.GetColor(reverse ? colorCount - 1 - i : i);
            colors.Add(Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue));
        }

        // This is the final color stop, about endPosition.
        var last = positions[^1];

        // Trailing black stops are added only when the colors end before 0.998.
        if (last < 0.998f)
        {
            colors.Add(Color.Black);
            positions.Add(last + 0.001f);

            colors.Add(Color.Black);
            positions.Add(1f); // end transparent
        }

        return new()
        {
            Colors = colors.ToArray(),
            Positions = positions.ToArray()
        };
    }

    internal static ColorBlend GetColorBlendDoughnut(SKColor skcolor, float startPosition, float endPosition,
        bool blendStart, bool blendEnd)
    {
        var color = ToColor(skcolor);

        endPosition = Math.Min(1, Math.Max(startPosition + 0.001f, endPosition)); // between 0.001f and 1.0f
        startPosition = Math.Max(0, Math.Min(endPosition - 0.001f, startPosition)); // between 0.0f and endPosition - 0.001f

        var colors = new List<Color>();
        var positions = new List<float>();

        // Each outer stop is transparent when its blend flag is set, and the solid color
        // otherwise.
        colors.Add(blendStart ? Color.Transparent : color);
        positions.Add(0);

        if (startPosition > 0.002f)
        {
            colors.Add(blendStart ? Color.Transparent : color);
            positions.Add(startPosition - 0.001f);
        }

        // The full color peaks at the midpoint; for example, 0.2 to 0.6 puts it at 0.4.
        positions.Add((startPosition + endPosition) / 2);
        colors.Add(color);

        if (endPosition < 0.998f)
        {
            colors.Add(blendEnd ? Color.Transparent : color);
            positions.Add(endPosition + 0.001f);
        }

        colors.Add(blendEnd ? Color.Transparent : color);
        positions.Add(1);

        return new()
        {
            Colors = colors.ToArray(),
            Positions = positions.ToArray()
        };
    }

    /// <summary>
    /// Copies the alpha, red, green and blue channels one by one.
    /// </summary>
    internal static Color ToColor(SKColor color) => Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

    internal static PointF[] ToPoints(SKPoint[] points) =>
        points.Select(skp => new PointF(skp.X, skp.Y)).ToArray();
    #endregion
}
