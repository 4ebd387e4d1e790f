/*
 * Keeps the string parameter from holding blank text by substituting a fixed fallback.
 */
namespace ZenriVel.Sequence.MotionEffects;

public sealed class ParmStringNonBlank : ParmString
{
	private readonly string subForEmpty;

	public ParmStringNonBlank(string label, string subForEmpty) : base(label)
	{
		// Must be assigned before Value, because the Value setter reads it to replace blank input.
		this.subForEmpty = subForEmpty;
		this.Value = subForEmpty;
	}

	public override string? Value
	{
		get => base.Value;

		set
		{
			// Null, empty and whitespace-only text all become the fallback.
			if (string.IsNullOrWhiteSpace(value))
			{
				value = this.subForEmpty;
			}

			base.Value = value;
		}
	}
}
