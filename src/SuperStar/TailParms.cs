/*
 * Holds the countdown settings that TailEffect uses to time on and off phases, fixed per effect
 * style and speed. Instances come only from four static tables, full and halved for shimmer and
 * for twinkle, and are handed out by GetParms, so callers share the same immutable objects. Each
 * entry supplies a random span plus separate on and off bases, from which TailEffect draws phase
 * lengths measured in calls.
 */
using System;

namespace ZenriVel.Sequence.SuperStar
{
    /// <summary>
    /// One of these per shimmer and twinkle speed.
    /// </summary>
    public class TailParms
    {
        /// <summary>
        /// Private, so the static tables below are the only source of values.
        /// </summary>
        private TailParms(int baseRandomValue, int baseOnValue, int baseOffValue, TailEffectStyle effect)
        {
            BaseRandomValue = baseRandomValue;
            BaseOnValue = baseOnValue;
            BaseOffValue = baseOffValue;
            Effect = effect;
        }

        public int BaseRandomValue { get; }
        public int BaseOnValue { get; }
        public int BaseOffValue { get; }
        public TailEffectStyle Effect { get; }

        /// <summary>
        /// Gets the parameters needed to tweak the countdowns.
        /// </summary>
        /// <param name="effectType">No effect, shimmer or twinkle.</param>
        /// <param name="shimmerSpeed">Speed one to ten.</param>
        /// <param name="twinkleSpeed">Speed one to ten.</param>
        /// <param name="isSmoothEffect">Half the time for smoothing effect.</param>
        /// <returns></returns>
        public static TailParms? GetParms(TailEffectStyle effectType, int shimmerSpeed, int twinkleSpeed, bool isSmoothEffect = false)
        {
            // Speeds run one to ten and are clamped, so 0 or less maps to the first row and 11 or
            // more to the last; shimmerSpeed 3 selects row 2, (25, 25, 7). Any style other than
            // shimmer or twinkle returns null, which RenderPixelElement treats as no tail effect.
            switch (effectType)
            {
                case TailEffectStyle.Shimmer:
                    int speed = Math.Clamp(shimmerSpeed - 1, 0, ShimmerTable.Length - 1);
                    // isSmoothEffect swaps in the halved table at the same row index.
                    return isSmoothEffect ? ShimmerTableHalf[speed] : ShimmerTable[speed];
                case TailEffectStyle.Twinkle:
                    speed = Math.Clamp(twinkleSpeed - 1, 0, TwinkleTable.GetLength(0) - 1);
                    return isSmoothEffect ? TwinkleTableHalf[speed] : TwinkleTable[speed];
            }
            return null;
        }

        /// <summary>
        /// Columns are random span, on base and off base, and phases shorten as speed rises down
        /// the table. Row 0 gives on phases of 40 to 79 calls and off phases of 11 to 50; row 9
        /// gives on phases of one call and off phases of two.
        /// </summary>
        private static readonly TailParms[] ShimmerTable = new TailParms[]
        {
            new(40, 40, 11, TailEffectStyle.Shimmer),
            new(30, 30, 9, TailEffectStyle.Shimmer),
            new(25, 25, 7, TailEffectStyle.Shimmer),
            new(18, 18, 6, TailEffectStyle.Shimmer),
            new(12, 12, 5, TailEffectStyle.Shimmer),
            new(8, 8, 4, TailEffectStyle.Shimmer),
            new(5, 5, 3, TailEffectStyle.Shimmer),
            new(3, 3, 2, TailEffectStyle.Shimmer),
            new(2, 2, 2, TailEffectStyle.Shimmer),
            new(1, 1, 2, TailEffectStyle.Shimmer)
        };

        /// <summary>
        /// Roughly half of each full-table entry. Zero spans and bases are valid because
        /// Random.Next(0) returns 0: row 9, (0, 0, 1), alternates on and off on every call.
        /// </summary>
        private static readonly TailParms[] ShimmerTableHalf = new TailParms[]
        {
            new(20, 20, 5, TailEffectStyle.Shimmer),
            new(15, 15, 4, TailEffectStyle.Shimmer),
            new(12, 12, 3, TailEffectStyle.Shimmer),
            new(9, 9, 3, TailEffectStyle.Shimmer),
            new(6, 6, 2, TailEffectStyle.Shimmer),
            new(4, 4, 2, TailEffectStyle.Shimmer),
            new(2, 2, 1, TailEffectStyle.Shimmer),
            new(1, 1, 1, TailEffectStyle.Shimmer),
            new(1, 1, 1, TailEffectStyle.Shimmer),
            new(0, 0, 1, TailEffectStyle.Shimmer)
        };


        /// <summary>
        /// Twinkle keeps the span small and puts most of the length into the on base, so each
        /// channel stays lit for long runs broken by short off gaps. Row 0 gives on phases of 50 to
        /// 59 calls and off phases of 11 to 20.
        /// </summary>
        private static readonly TailParms[] TwinkleTable = new TailParms[]
        {
            new(10, 50, 11, TailEffectStyle.Twinkle),
            new(8, 40, 9, TailEffectStyle.Twinkle),
            new(6, 30, 7, TailEffectStyle.Twinkle),
            new(5, 25, 6, TailEffectStyle.Twinkle),
            new(4, 18, 5, TailEffectStyle.Twinkle),
            new(3, 12, 4, TailEffectStyle.Twinkle),
            new(2, 8, 3, TailEffectStyle.Twinkle),
            new(1, 4, 2, TailEffectStyle.Twinkle),
            new(1, 2, 2, TailEffectStyle.Twinkle),
            new(1, 1, 2, TailEffectStyle.Twinkle)
        };

        /// <summary>
        /// Halved twinkle timings. The zero spans in the last rows make every phase length fixed
        /// rather than random.
        /// </summary>
        private static readonly TailParms[] TwinkleTableHalf = new TailParms[]
        {
            new(5, 25, 5, TailEffectStyle.Twinkle),
            new(4, 20, 4, TailEffectStyle.Twinkle),
            new(3, 15, 3, TailEffectStyle.Twinkle),
            new(2, 12, 3, TailEffectStyle.Twinkle),
            new(2, 9, 2, TailEffectStyle.Twinkle),
            new(1, 6, 2, TailEffectStyle.Twinkle),
            new(1, 4, 1, TailEffectStyle.Twinkle),
            new(0, 2, 1, TailEffectStyle.Twinkle),
            new(0, 1, 1, TailEffectStyle.Twinkle),
            new(0, 0, 1, TailEffectStyle.Twinkle)
        };
    }
}
