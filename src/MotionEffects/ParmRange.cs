/*
 * Holds a start and end pair inside fixed bounds, with a minimum gap, as a parameter. The
 * constructor validates the bounds and precomputes LogMin and Span. UpdateRange is the single
 * point that stores new values and raises ValueChanged, and FromString and Reset both feed it.
 * ToString writes the "R<start>R<end>" form that FromString reads back.
 */
using System;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmRange : IParm
{
	private bool enabled = true;

	public ParmRange(string label, int minValue, int maxValue, int minRange, bool logScale, string formatString = "{0} - {1}")
	{
		if (maxValue <= minValue)
		{
			throw new ArgumentException("Max must be greater than min", nameof(maxValue));
		}

		if (logScale && minValue <= 0)
		{
			throw new ArgumentException("Min must be greater than 0 when using the log scale", nameof(minValue));
		}

		this.Label = label;

		this.Minimum = minValue;
		this.Maximum = maxValue;
		this.MinRange = minRange;
		// Both ends start at minValue, so a fresh range is empty until FromString or Reset runs.
		this.StartValue = minValue;
		this.EndValue = minValue;
		this.LogScale = logScale;
		this.FormatString = formatString;

		// With log scale, Span is the log distance, e.g. min 1 and max 100 give LogMin 0 and Span
		// about 4.605; otherwise min 10 and max 110 give Span 100.
		this.LogMin = logScale ? Math.Log(minValue) : 0;
		this.Span = logScale ? Math.Log(maxValue) - this.LogMin : maxValue - minValue;
	}

	public event EventHandler? ValueChanged;

	public event EventHandler? IsEnabledChanged;

	public string Label { get; }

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

	public int Minimum { get; }

	public int Maximum { get; }

	public int MinRange { get; }

	public bool LogScale { get; }

	public string FormatString { get; }

	public int StartValue { get; private set; }

	public int EndValue { get; private set; }

	public double LogMin { get; }
	public double Span { get; }

	public bool UsesAudio => false;

	public void UpdateRange(int startValue, int endValue)
	{
		// Skips the event when neither end changes. No clamping happens here; FromString does its
		// own clamping before calling in.
		if (this.StartValue == startValue && this.EndValue == endValue)
		{
			return;
		}

		this.StartValue = startValue;
		this.EndValue = endValue;
		this.ValueChanged?.Invoke(this, EventArgs.Empty);
	}

	public void FromString(string stringValue)
	{
		var start = this.Minimum;
		var end = this.Maximum;

		if (!string.IsNullOrEmpty(stringValue))
		{
			// The first character is the delimiter, so "R10R50" splits its remainder on 'R' into
			// "10" and "50". A part that does not parse keeps Minimum or Maximum.
			var delim = stringValue[0];
			var parts = stringValue[1..].Split(delim);
			if (parts.Length >= 2)
			{
				start = int.TryParse(parts[0], out var parsedStart) ? parsedStart : start;
				end = int.TryParse(parts[1], out var parsedEnd) ? parsedEnd : end;
			}
		}

		// Start may not sit closer than MinRange below Maximum, and end not closer than MinRange
		// above Minimum. With bounds 0..100 and MinRange 10, start 80 and end 85 survive clamping,
		// and then end is pushed to 90.
		start = Math.Clamp(start, this.Minimum, this.Maximum - this.MinRange);
		end = Math.Clamp(end, this.Minimum + this.MinRange, this.Maximum);

		if (end - start < this.MinRange)
		{
			end = start + this.MinRange;
		}

		this.UpdateRange(start, end);
	}

	public override string ToString()
	{
		// do not translate
		return string.Concat("R", this.StartValue, "R", this.EndValue);
	}

	public void Reset()
	{
		// Restores the full span from Minimum to Maximum.
		this.UpdateRange(this.Minimum, this.Maximum);
	}
}
