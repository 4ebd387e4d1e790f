/*
 * Holds four on/off flags for left, top, right and bottom as a parameter and turns them into a
 * horizontal and vertical origin. Update is where the flags are stored and ValueChanged is raised.
 * SetAll and FromString both go through Update.
 */
using System.Reflection;
using ZenriVel.DotNetShared.TreeViewAdvModel;

namespace ZenriVel.Sequence.MotionEffects;

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public class ParmSides(string label) : IParm
{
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

	public bool Left { get; private set; }
	public bool Top { get; private set; }
	public bool Right { get; private set; }
	public bool Bottom { get; private set; }

	/// <summary>
	/// True when no side is selected.
	/// </summary>
	public bool None => !this.Bottom && !this.Left && !this.Right && !this.Top;

	/// <summary>
	/// Returns 0 for left only, 1 for right only, and 0.5 when both or neither side is set; OriginY
	/// does the same for top and bottom.
	/// </summary>
	public float OriginX
	{
		get
		{
			if (this.Left && !this.Right)
			{
				return 0.0f;
			}

			if (!this.Left && this.Right)
			{
				return 1.0f;
			}

			return 0.5f;
		}
	}

	public float OriginY
	{
		get
		{
			if (this.Top && !this.Bottom)
			{
				return 0.0f;
			}

			if (!this.Top && this.Bottom)
			{
				return 1.0f;
			}

			return 0.5f;
		}
	}

	public bool UsesAudio => false;

	public void Update(bool left, bool top, bool right, bool bottom)
	{
		if (this.Left == left && this.Top == top && this.Right == right && this.Bottom == bottom)
		{
			return;
		}

		this.Left = left;
		this.Top = top;
		this.Right = right;
		this.Bottom = bottom;
		this.ValueChanged?.Invoke(this, EventArgs.Empty);
	}

	public void SetAll(bool newValue)
	{
		this.Update(newValue, newValue, newValue, newValue);
	}

	public override string ToString()
	{
		// Writes left, right, top, bottom in that order, which differs from Update's left, top,
		// right, bottom argument order; FromString reads the same order that this writes.
		return (this.Left ? "T" : "F") + (this.Right ? "T" : "F") + (this.Top ? "T" : "F") + (this.Bottom ? "T" : "F");
	}

	public void FromString(string? s)
	{
		if (string.IsNullOrEmpty(s))
		{
			// An empty value selects all four sides.
			s = "TTTT";
		}

		// Missing trailing flags count as off, so "T" becomes "TFFF", which is left only. Case
		// does not matter after the upper-casing below.
		while (s.Length < 4)
		{
			s += "F";
		}

		s = s.ToUpperInvariant();
		var left = s[0] == 'T';
		var right = s[1] == 'T';
		var top = s[2] == 'T';
		var bottom = s[3] == 'T';
		this.Update(left, top, right, bottom);
	}
}
