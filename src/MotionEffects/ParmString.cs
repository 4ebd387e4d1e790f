/*
 * Holds a nullable string parameter whose text form is URI-escaped, so separator characters in the
 * value do not leak into the serialized string. Setting Value runs OnValueChanged only when the
 * text actually differs. Subclasses override Value or OnValueChanged to add behavior around that
 * hook.
 */
namespace ZenriVel.Sequence.MotionEffects;

public class ParmString(string label) : IParm
{
	private string? value;
	private bool enabled = true;

	public event EventHandler? ValueChanged;

	public event EventHandler? IsEnabledChanged;

	public string Label { get; } = label;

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

	public virtual string? Value
	{
		get => this.value;
		set
		{
			// Ordinal comparison, so setting the same text does nothing.
			if (this.value == value)
			{
				return;
			}

			this.value = value;
			this.OnValueChanged(EventArgs.Empty);
		}
	}

	public bool UsesAudio => false;

	protected virtual void OnValueChanged(EventArgs e)
	{
		this.ValueChanged?.Invoke(this, EventArgs.Empty);
	}

	public virtual void FromString(string? stringValue)
	{
		// Unescapes percent-encoded text, e.g. "a%2Fb" becomes "a/b".
		this.Value = Uri.UnescapeDataString(stringValue!);
	}

	public override string ToString()
	{
		// A null value is written as an empty string.
		return Uri.EscapeDataString(this.Value ?? string.Empty);
	}
}
