/*
 * Holds an integer Value alongside a fixed array of strings as a parameter, serialized as a plain
 * invariant-culture number.
 */
using System.Globalization;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmStringArray(string label, string[] values) : IParm
{
	private int value;
	private bool enabled = true;
	public string Label { get; } = label;

	public string[] Strings { get; } = values;

	public bool UsesAudio => false;

	public bool IsEnabled
	{
		get => this.enabled;
		set
		{
			if (this.enabled == value)
			{
				return;
			}

			this.enabled = value;
			this.IsEnabledChanged?.Invoke(this, EventArgs.Empty);
		}
	}
		
	public int Value
	{
		get => this.value;
		set
		{
			if (this.value == value)
			{
				return;
			}

			// ValueChanged fires only on an actual change.
			this.value = value;
			this.ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
		

	public event EventHandler? ValueChanged;
	public event EventHandler? IsEnabledChanged;

	public void FromString(string? stringValue)
	{
		// Text that is not an integer leaves Value unchanged.
		if (int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var temp))
		{
			this.Value = temp;
		}
	}

	public override string ToString()
	{
		return this.value.ToString(CultureInfo.InvariantCulture);
	}
}
