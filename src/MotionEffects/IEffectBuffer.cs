/*
 * Defines what an effect sees of the buffer it draws into: timing, palette colors, audio level,
 * size and pixel writes. In the shown implementation, times are ticks multiplied by a timer period
 * in milliseconds. EffectTime counts from the effect's start tick and SequenceTime from the
 * sequence start.
 */
using ZenriVel.DotNetShared.Color;
using System;
using System.Drawing.Drawing2D;

namespace ZenriVel.Sequence.MotionEffects
{
    /// <summary>
    /// Public effect buffer interface
    /// </summary>
    public interface IEffectBuffer
    {
        int EffectTime { get; }
        int EffectDuration { get; }
        int SequenceTime { get; }

        int ColorCount { get; }

        /// <summary>
        /// Recomputed when the absolute tick is set, as (tick − start + 1) / duration capped at 1.
        /// It is 0 for a nonpositive duration or a negative tick. For example, start 10, duration
        /// 40 and tick 29 give 20/40 = 0.5.
        /// </summary>
        double TimeRatio { get; }

        IAudioEffectData AudioData { get; }
        float CurrentAudioPower { get; }

        int Width { get; }
        int Height { get; }
        int NumPixels { get; }
        double DiagLen { get; }

        Random ThreadSafeRandom { get; }

        System.Drawing.Color GetColor(int colorIdx);
        PreMultColor GetPreMultColor(int colorIdx);
        HSVValue GetHSV(int colorIdx);

        PreMultColor GetTransparentColor(int colorIdx, double alpha01);
        PreMultColor GetTransparentColor(System.Drawing.Color color, double alpha01);

        ColorBlend GetColorBlend(float startPosition, float endPosition, bool reverse);
        ColorBlend GetColorBlendDoughnut(System.Drawing.Color color, float startPosition, float endPosition, bool blendStart, bool blendEnd);

        /// <summary>
        /// n is clamped to [0, 0.99999]. A non-circular blend spreads colors over n*(count−1), and
        /// a circular one over n*count so the last color blends back to the first. With 3 colors
        /// and n 0.5, a non-circular blend gives bearing 1.0, which is exactly color 1.
        /// </summary>
        System.Drawing.Color GetMultiColorBlend(double n, bool circular);
        void SetColorBlend(int x, int y, double n, bool circular);

        HSVValue GetRandomHue();
        HSVValue GetColorInRange(HSVValue hsv1, HSVValue hsv2);

        void SetRGB(int x, int y, byte newR, byte newG, byte newB);
        void SetHue(int x, int y, double newHue);
        void DrawHorizontlLine(int y, HSVValue hsv);
        void DrawHorizontlLine(int y, PreMultColor color);
        void DrawVerticalLine(int x, HSVValue hsv);
        void DrawVerticalLine(int x, PreMultColor color);
        void SetHSV(int x, int y, HSVValue hsv);
        void CheckThenSetHSV(int x, int y, HSVValue hsv);
        void CheckThenSetColor(int x, int y, PreMultColor color);
        PreMultColor GetColor(int x, int y);
        void SetColor(int x, int y, PreMultColor color);
        void Clear();
        void LoadBitmap(System.Drawing.Bitmap b);
        void LoadBitmapOffset(System.Drawing.Bitmap b, int dx, int dy);
        /// <summary>
        /// The offset is half the size difference, using integer division. A bitmap 14 wide in a
        /// buffer 10 wide gets dx −2, so its outer columns are dropped.
        /// </summary>
        void LoadBitmapCenter(System.Drawing.Bitmap b);
    }
}
