/*
 * An immutable value that pairs an X and Y position with a PreMultColor; only code in this
 * assembly can construct one.
 */
using ZenriVel.Sequence.MotionEffects;

namespace ZenriVel.Sequence {
    public readonly struct MotionRowIntensityEntry {
        internal MotionRowIntensityEntry(int x, int y, PreMultColor color) {
            X = x;
            Y = y;
            Color = color;
        }
        public int X { get; }
        public int Y { get; }
        public PreMultColor Color { get; }
    }
}
