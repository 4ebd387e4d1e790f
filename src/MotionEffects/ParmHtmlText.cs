/*
 * Inherits all storage and string conversion from ParmString unchanged.
 */
namespace ZenriVel.Sequence.MotionEffects
{
    public class ParmHtmlText : ParmString
    {
        public ParmHtmlText(string label) : base(label)
        {
        }
    }
}
