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
        /// Always leaves buffer non-null. A buffer that already has the right size is cleared, and
        /// a new one starts out zeroed.
        /// </summary>
        public static void CheckAndClear(IRenderParms renderParms, [NotNull] ref RenderRgbArray? buffer)
        {
            if (CheckSize(renderParms, ref buffer))
                buffer.Clear();
        }

        /// <summary>
        /// Returns false when a new buffer was made, and the caller then knows the old contents
        /// were lost.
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

        /// <summary>
        /// newHue is taken as 0–1 around the colour wheel and split into six sectors. In each
        /// sector one channel ramps through 256 steps. Hue 1.0 wraps to sector 0, which is red.
        /// </summary>
        public void SetHue(int x, int y, double newHue)
        {
            double num = newHue * 6.0;
            int num2 = (int)num;
            byte b = (byte)((num - num2) * 256.0);
            byte b2 = (byte)(255 - b);
            byte r;
            byte g;
            byte b3;
            switch (num2 % 6)
            {
                case 0:
                    r = byte.MaxValue;
                    g = b;
                    b3 = 0;
                    break;
                case 1:
                    r = b2;
                    g = byte.MaxValue;
                    b3 = 0;
                    break;
                case 2:
                    r = 0;
                    g = byte.MaxValue;
                    b3 = b;
                    break;
                case 3:
                    r = 0;
                    g = b2;
                    b3 = byte.MaxValue;
                    break;
                case 4:
                    r = b;
                    g = 0;
                    b3 = byte.MaxValue;
                    break;
                default:
                    r = byte.MaxValue;
                    g = 0;
                    b3 = b2;
                    break;
            }

            // SetRGB does no bounds check, unlike SetColor.
            Bitmap.SetRGB(x, y, r, g, b3);
        }

        public void SetHSV(int x, int y, HSVValue hsv)
        {
            SetColor(x, y, hsv.ToColor());
        }

        public void Clear() => Bitmap.Clear();
    }
}
