/*
 * Stores a file path relative to the effect base and percent-escaped, and restores the full path
 * on load.
 */
using System;

namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmFilePath : ParmString
    {
        public ParmFilePath(string label) : base(label)
        {
        }

        /// <summary>
        /// A null path becomes an empty string before escaping.
        /// </summary>
        public override string ToString() => Uri.EscapeDataString(EffectBase.GetRelativePath(Value) ?? string.Empty);

        public override void FromString(string stringValue) => Value = EffectBase.GetFullPath(Uri.UnescapeDataString(stringValue));
    }
}
