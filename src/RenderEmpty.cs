/*
 * A zero-sized render result: every pixel read returns transparent, and Clear does nothing.
 */
namespace ZenriVel.Sequence
{
    public class RenderEmpty : IRenderResult
    {
        public PreMultColor GetPreMultColor(int x, int y) => PreMultColor.Transparent;
        public int Width => 0;
        public int Height => 0;
        public void Clear() { }
    }
}
