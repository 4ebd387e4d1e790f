/*
 * Adds no behavior beyond ParmString; only the type is different.
 */
namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmFontName : ParmString
    {
        public ParmFontName(string label) : base(label)
        {
        }
    }
}
