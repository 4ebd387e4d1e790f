/*
 * Reuses ParmFilePath's behavior unchanged under its own type name.
 */
using ZenriVel.DotNetShared;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmMovieFile(string label) : ParmFilePath(label)
{
}
