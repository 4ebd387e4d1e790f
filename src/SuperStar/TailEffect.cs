/*
 * Switches a color on and off over successive calls to give a tail a shimmer or twinkle look. Each
 * instance holds one on/off countdown per color byte, seeded from a shared Random and a TailParms
 * entry. Every call to DoShimmerAndTwinkle advances the countdowns and blanks the color, or single
 * bytes of it, while a countdown is in its off phase. The flicker only progresses when the same
 * instance is called again for later time slices.
 */
using System;

namespace ZenriVel.Sequence.SuperStar
{
    public class TailEffect
    {
        /// <summary>
        /// One of these per element.
        /// </summary>
        private struct DelayCountType
        {
            /// <summary>
            /// Picks the starting phase by drawing one value below BaseRandomValue plus BaseOnValue
            /// and one below BaseRandomValue plus BaseOffValue, then starting in whichever phase
            /// drew larger; a tie starts off. With (40, 40, 11) the on draw is 0 to 79 and the off
            /// draw 0 to 50, so starting on is more likely.
            /// </summary>
            internal void Init(Random random, TailParms tailParms)
            {
                int valueOn = random.Next(tailParms.BaseRandomValue + tailParms.BaseOnValue);
                int valueOff = random.Next(tailParms.BaseRandomValue + tailParms.BaseOffValue);
                if (valueOn > valueOff)
                {
                    countDown = valueOn;
                    On = true;
                }
                else
                {
                    countDown = valueOff;
                    On = false;
                }
            }

            /// <summary>
            /// Decrements once per call. When the count has reached zero, it first flips phase and
            /// reloads from a draw below BaseRandomValue plus that phase's base. With (40, 40, 11)
            /// an on phase therefore lasts 40 to 79 calls and an off phase 11 to 50.
            /// </summary>
            internal void DoCountDown(Random random, TailParms tailParms)
            {
                if (countDown <= 0)
                {
                    if (On)
                    {
                        countDown = random.Next(tailParms.BaseRandomValue) + tailParms.BaseOffValue;
                        On = false;
                    }
                    else
                    {
                        countDown = random.Next(tailParms.BaseRandomValue) + tailParms.BaseOnValue;
                        On = true;
                    }
                }
                countDown -= 1;
            }

            internal bool On { get; private set; }
            private int countDown;
        }

        /// <summary>
        /// Array elements are variables, so Init and DoCountDown called on delayCounts[i] update
        /// the stored struct in place rather than a copy.
        /// </summary>
        private readonly DelayCountType[] delayCounts;

        public TailEffect(Random random, TailParms delayParms)
        {
            delayCounts = new DelayCountType[RGBWColorType.ByteLength];
            for (int bytePos = 0; bytePos < delayCounts.Length; ++bytePos)
            {
                delayCounts[bytePos].Init(random, delayParms);
            }
        }

        /// <summary>
        /// Effect can shimmer or twinkle.  Shimmer adds/subtracts the full pixel,
        /// twinkle adds each color independently.  The intervals vary depending on
        /// the speed. These are picked up from a table.
        /// </summary>
        /// <param name="originalColor">The original color.</param>
        /// <param name="tailParms">The tailParasm.</param>
        /// <param name="random">The random.</param>
        /// <returns></returns>
        public RGBWColorType DoShimmerAndTwinkle(RGBWColorType originalColor, TailParms tailParms, Random random)
        {
            TailEffectStyle effect = tailParms.Effect;
            switch (effect)
            {
                // Only the first countdown advances, and the whole color becomes Empty while it is
                // off.
                case TailEffectStyle.Shimmer:
                    {
                        delayCounts[0].DoCountDown(random, tailParms);
                        if (!delayCounts[0].On)
                        {
                            return RGBWColorType.Empty;
                        }
                        return originalColor;
                    }
                // Each byte has its own countdown, so channels switch off independently and the
                // visible color can shift while some channels are dark.
                case TailEffectStyle.Twinkle:
                    {
                        byte[] newBytes = new byte[RGBWColorType.ByteLength];
                        for (int i = 0; i < RGBWColorType.ByteLength; i++)
                        {
                            delayCounts[i].DoCountDown(random, tailParms);
                            newBytes[i] = delayCounts[i].On ? originalColor.Bytes[i] : (byte)0;
                        }
                        return new RGBWColorType(newBytes);
                    }
            }
            // Any other style returns the color unchanged without advancing any countdown.
            return originalColor;
        }
    }
}
