/*
 * Renders into an SKBitmap that keeps alpha and exposes it as IRenderResult, with rows read
 * bottom-up. CheckSize keeps one buffer per caller across frames. It clears the buffer when the
 * size still matches, and disposes and replaces it when the size differs. The class also builds
 * percent-based colour-matrix filters and recolours a bitmap by mapping each pixel's alpha to
 * palette colours.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenriVel.Sequence
{
    public class RenderSkia : IRenderResult, IDisposable
    {
        /// <summary>
        /// isOpaque is false, so the bitmap keeps per-pixel alpha.
        /// </summary>
        public RenderSkia(int width, int height) => Bitmap = new SKBitmap(width, height, false);

        public static void CheckSize(IRenderParms renderParms, [NotNull] ref RenderSkia? buffer)
        {
            if (buffer == null || buffer.Bitmap.Width != renderParms.Width || buffer.Bitmap.Height != renderParms.Height)
            {
                // SKBitmap holds native memory, so the old buffer is disposed before the reference
                // is replaced.
                buffer?.Dispose();
                buffer = new RenderSkia(renderParms.Width, renderParms.Height);
            }

            else
                buffer.Clear();
        }

        public SKBitmap Bitmap { get; }

        public int Width => Bitmap.Width;

        public int Height => Bitmap.Height;

        public PreMultColor GetPreMultColor(int x, int y)
        {
            if (x >= 0 && x < Bitmap.Width && y >= 0 && y < Bitmap.Height)
            {
                // Reads are flipped so y counts up from the bitmap's last row. Reads outside the
                // bitmap return transparent.
                var flipY = Bitmap.Height - y - 1;
                return new PreMultColor(Bitmap.GetPixel(x, flipY));
            }
            else
                return PreMultColor.Transparent;
        }

        /// <summary>
        /// SKColors.Empty is all zero: transparent black.
        /// </summary>
        public void Clear() => Bitmap.Erase(SKColors.Empty);

        public void SetColor(int x, int y, SKColor color)
        {
            if (x >= 0 && x < Bitmap.Width && y >= 0 && y < Bitmap.Height)
                Bitmap.SetPixel(x, y, color);
        }

        // public methods

        public static SKColorFilter? GetColorFilter(int red, int green, int blue, int alpha)
        {
            // The values are percentages where 100 means unchanged, so null is returned in place
            // of an identity filter.
            if (red == 100 && green == 100 && blue == 100 && alpha == 100) // all defaults
                return null;

            // A row-major 4×5 matrix that scales each channel by its own factor with no offset.
            // Red 50 halves the red channel.
            return SKColorFilter.CreateColorMatrix(
            [
                red / 100f, 0, 0, 0, 0,
                0, green / 100f, 0, 0, 0,
                0, 0, blue / 100f, 0, 0,
                0, 0, 0, alpha / 100f, 0
            ]);
        }

        public void ApplyMetaballColorMap(IRenderParms renderParms, bool blend, int alphaCutoff)
        {
            // Splits the 0–255 alpha range into one band per palette colour. With 4 colours,
            // bandSize is 64, so alpha 130 picks colour 2.
            int bandSize = 255 / renderParms.ColorCount + 1;
            for (int x = 0; x < Bitmap.Width; x++)
            {
                for (int y = 0; y < Bitmap.Height; y++)
                {
                    var color = Bitmap.GetPixel(x, y);
                    // Pixels with zero alpha are left untouched. For the rest, the colour comes
                    // from the palette, and alpha below alphaCutoff is kept while higher alpha
                    // becomes opaque. With a cutoff of 128, alpha 100 stays 100 and alpha 200
                    // becomes 255.
                    if (color.Alpha > 0)
                    {
                        // The +1 in bandSize keeps alpha 255 below ColorCount: with 3 colours
                        // bandSize is 86, and 255 / 86 is 2. ColorCount must be at least 1, since
                        // it is a divisor.
                        var mappedColor = blend ? renderParms.GetMultiColorBlend(color.Alpha / 255.0d, false) : renderParms.GetColor(color.Alpha / bandSize);
                        var alpha = color.Alpha < alphaCutoff ? color.Alpha : (byte)255;
                        Bitmap.SetPixel(x, y, mappedColor.WithAlpha(alpha));
                    }
                }
            }
        }

        public void Dispose() => Bitmap.Dispose();
    }
}
