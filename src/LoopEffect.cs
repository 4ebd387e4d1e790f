using System;
using System.Reflection;

namespace ZenriVel.Sequence {
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class LoopEffect {
        public const int MaxLoopCount = 100;
        public const int MinSpeedModifier = -50;
        public const int MaxSpeedModifier = 100;

        int loopCount;
        int speedModifier;

        /// <summary>
        /// LoopEffect constructor
        /// </summary>
        /// <param name="count">Number of loops</param>
        /// <param name="speedPct">Speed of loop (between -50 and 100 percent)</param>
        public LoopEffect(int count = 1, int speedPct = 0) {
            LoopCount = count;
            SpeedModifierPercent = speedPct;
        }

        /// <summary>
        /// Gets/Sets LoopCount (from 0-100)
        /// </summary>
        public int LoopCount {
            get => loopCount;
            // Out-of-range counts are clamped rather than rejected, e.g. 150 becomes 100 and -3
            // becomes 0.
            set => loopCount = Math.Clamp(value, 0, MaxLoopCount);
        }

        /// <summary>
        /// Gets/Sets Speed PCT (between -50 and 100)
        /// </summary>
        public int SpeedModifierPercent {
            get => speedModifier;
            // Clamped to -50..100, so the ratio stays within 0.5..2.0.
            set => speedModifier = Math.Min(MaxSpeedModifier, Math.Max(MinSpeedModifier, value));
        }

        /// <summary>
        /// Gets the SpeedModifierPcnt as a real speed ratio
        /// </summary>
        public double SpeedRatio => ToSpeedRatio(SpeedModifierPercent);

        /// <summary>
        /// Returns a user friendly desription of the loop effect
        /// </summary>
        public string UserDescription => $"Loops: {LoopCount}, Speed mod: {(SpeedModifierPercent == 0 ? "none" : SpeedModifierPercent + "%")}";

        /// <summary>
        /// Returns string version of the loop
        /// </summary>
        public string GridLabel => SpeedModifierPercent == 0 ? $"{LoopCount}" : $"{LoopCount}{SpeedModifierPercent.ToString("+;-; ")}";

        /// <summary>
        /// Converts speed percent into a real speed ratio
        /// </summary>
        /// <param name="speedPercent">-50 - 100</param>
        /// <returns>Speed ratio</returns>
        public static double ToSpeedRatio(int speedPercent) => 1.0 + (speedPercent / 100.0);

        /// <summary>
        /// Converts a speed ratio into speed percent
        /// </summary>
        /// <param name="speedRatio">Real speed</param>
        /// <returns>Speed percent (-50 to 100)</returns>
        public static int FromSpeedRatio(double speedRatio) => (int)Math.Round((speedRatio * 100.0) - 100.0);

        /// <summary>
        /// Tries to parse LoopEffect from string
        /// </summary>
        /// <param name="effectString">String to parse</param>
        /// <param name="effect">Result of parsing</param>
        /// <returns>True if successfull</returns>
        public static bool TryParse(string effectString, out LoopEffect effect) {
            if (!string.IsNullOrEmpty(effectString)) {
                return TryParse(effectString.Split('|'), out effect);
            } else {
                effect = null;
                return false;
            }
        }

        /// <summary>
        /// Tries to parse LoopEffect from string array
        /// </summary>
        /// <param name="segments">Split string component</param>
        /// <param name="effect">Result of parsing</param>
        /// <returns>True if successful</returns>
        public static bool TryParse(string[] segments, out LoopEffect effect) {
            // Expects exactly "loops|speed", as written by ToString; values are clamped by the
            // constructor, not rejected.
            if (segments.Length == 2 && int.TryParse(segments[0], out int loops) && int.TryParse(segments[1], out int speed)) {
                effect = new LoopEffect(loops, speed);
                return true;
            } else {
                effect = null;
                return false;
            }
        }
        public override string ToString() => $"{LoopCount}|{SpeedModifierPercent}";
    }
}
