/*
 * Adapts an RgbArrayClass bitmap to IRenderResult and adds colour writes that ignore pixels
 * outside the bitmap. The static helpers let a caller keep one buffer across frames. The buffer is
 * reused while its size matches the render parameters and replaced when it does not.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenriVel.Sequence
{
    internal class RenderRgbArray : IRenderResult
    {
        public RenderRgbArray(int width, int height)
        {
            Bitmap = new RgbArrayClass(width, height);
        }

        public RgbArrayClass Bitmap { get; }

        public int Width => Bitmap.Width;

        public int Height => Bitmap.Height;

        /// <summary>
        /// Clears only a reused buffer. A newly made one already starts zeroed because its int
        /// array is new.
        /// </summary>
        public static void CheckAndClear(IRenderParms renderParms, [NotNull] ref RenderRgbArray? buffer)
        {
            if (CheckSize(renderParms, ref buffer))
                buffer.Clear();
        }

        /// <summary>
        /// Returns true when the buffer was reused and false when a new one was made. NotNull tells
        /// the compiler that buffer is non-null afterwards in both cases.
        /// </summary>
        public static bool CheckSize(IRenderParms renderParms, [NotNull] ref RenderRgbArray? buffer)
        {
            if (buffer != null && buffer.Bitmap.Width == renderParms.Width && buffer.Bitmap.Height == renderParms.Height)
            {
                return true;
            }
            else
            {
                buffer = new RenderRgbArray(renderParms.Width, renderParms.Height);
                return false;
            }
        }

        public PreMultColor GetPreMultColor(int x, int y)
        {
            return Bitmap.GetColor(x, y);
        }

        /// <summary>
        /// Writes outside the bitmap are ignored.
        /// </summary>
        public void SetColor(int x, int y, SKColor color)
        {
            if (x >= 0 && x < Bitmap.Width && y >= 0 && y < Bitmap.Height)
                Bitmap.SetColor(x, y, new PreMultColor(color));
        }

        public void SetColor(int x, int y, PreMultColor color)
        {
            if (x >= 0 && x < Bitmap.Width && y >= 0 && y < Bitmap.Height)
                Bitmap.SetColor(x, y, color);
        }

        public void SetHue(int x, int y, double newHue) => Bitmap.SetHue(x, y, newHue);

        /// <summary>
        /// Goes through the bounds-checked SetColor, so out-of-range points are ignored.
        /// </summary>
        public void SetHSV(int x, int y, HSVValue hsv)
        {
            SetColor(x, y, hsv.ToColor());
        }

        public void Clear() => Bitmap.Clear();
    }
}
