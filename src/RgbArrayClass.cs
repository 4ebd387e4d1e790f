/*
 * Stores a bitmap as packed ARGB ints in one flat array, with rows bottom-up so y = 0 is the last
 * row in memory. GetColor and UpdateColor return transparent or skip the write when the flat index
 * falls outside the array. SetColor, SetRGB, SetHue and AlphaBlend all write through SetArgb,
 * which checks nothing.
 */
namespace ZenriVel.Sequence
{
    public class RgbArrayClass
    {
        private readonly int[] rgbValues;

        public RgbArrayClass(int newWidth, int newHeight)
        {
            Width = newWidth;
            Height = newHeight;
            rgbValues = new int[NumPixels];
        }

        public int Height { get; }

        public int NumPixels => Width * Height;

        public int Width { get; }

        public void Clear() => Array.Clear(rgbValues, 0, rgbValues.Length);

        public PreMultColor GetColor(int x, int y)
        {
            // The row index is flipped: in a 10×5 bitmap, (3, 0) is element 43 and (3, 4) is
            // element 3. Only the flat index is checked, so x must stay within 0..Width-1 to
            // address the intended row.
            int argbPos = (Height - y - 1) * Width + x;
            if (argbPos >= 0 && argbPos < rgbValues.Length)
            {
                return new PreMultColor(rgbValues[argbPos]);
            }
            else
                return PreMultColor.Transparent;
        }

        public void UpdateColor(int x, int y, PreMultColor newColor, bool overlay)
        {
            int argbPos = (Height - y - 1) * Width + x; 
            if (argbPos >= 0 && argbPos < rgbValues.Length)
            {
                var startVal = new PreMultColor(rgbValues[argbPos]);
                // With overlay, the new colour is alpha-blended over the stored one; otherwise
                // MixMax combines the two.
                var endVal = overlay ? startVal.AlphaBlend(newColor) : startVal.MixMax(newColor);
                rgbValues[argbPos] = endVal.ARGB;
            }
        }

        public void Fill(PreMultColor color) => Array.Fill(rgbValues, color.ARGB);

        public void SetColor(int x, int y, PreMultColor color) => SetArgb(x, y, color.ARGB);

        public void AlphaBlend(int x, int y, PreMultColor color)
        {
            var tempColor = this.GetColor(x, y);
            tempColor = tempColor.AlphaBlend(color);
            this.SetArgb(x, y, tempColor.ARGB);
        }

        public void SetHue(int x, int y, double newHue)
        {
            double sectorPosition = newHue * 6.0;
            int sector = (int)sectorPosition;
            // A hue from 0 to 1 is split into six sectors, and the fraction within a sector
            // becomes a 0–255 ramp. Hue 0.25 gives sector 1 and rising 128, so red is 127, green
            // 255 and blue 0. Hue 1 wraps to sector 0, which is red.
            byte rising = (byte)((sectorPosition - sector) * 256.0);
            byte falling = (byte)(255 - rising);
            byte r;
            byte g;
            byte b;
            switch (sector % 6)
            {
                case 0:
                    r = byte.MaxValue;
                    g = rising;
                    b = 0;
                    break;
                case 1:
                    r = falling;
                    g = byte.MaxValue;
                    b = 0;
                    break;
                case 2:
                    r = 0;
                    g = byte.MaxValue;
                    b = rising;
                    break;
                case 3:
                    r = 0;
                    g = falling;
                    b = byte.MaxValue;
                    break;
                case 4:
                    r = rising;
                    g = 0;
                    b = byte.MaxValue;
                    break;
                default:
                    r = byte.MaxValue;
                    g = 0;
                    b = falling;
                    break;
            }

            // SetRGB does no bounds check, unlike RenderRgbArray.SetColor.
            SetRGB(x, y, r, g, b);
        }

        public void SetRGB(int x, int y, byte newR, byte newG, byte newB)
            => SetArgb(x, y, (unchecked((int)0xff000000) | (newR << 16) | (newG << 8) | newB));

        private void SetArgb(int x, int y, int argb)
        {
            int argbPos = (Height - y - 1) * Width + x;
            // An index outside the array throws IndexOutOfRangeException.
            rgbValues[argbPos] = argb;
        }
    }
}
