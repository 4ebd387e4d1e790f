/*
 * Pairs an integer value with a display label, as ParmStartStop presets use.
 */
namespace ZenriVel.Sequence.MotionEffects;

public class ParmPreset(int value, string label)
{
	public int Value { get; } = value;

	public string Label { get; } = label;
}
