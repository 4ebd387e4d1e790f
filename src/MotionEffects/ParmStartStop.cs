/*
 * Holds an integer parameter that is either a fixed value or a range animated over time by a mode
 * such as linear, sine wave or audio power. Every change funnels through Update(IntRangeMode,
 * ...), which swaps in the transition object for the mode and raises ValueChanged. The GetValue
 * methods then hand this parameter to that transition to compute the value at a render time.
 * TryParse and Serialize define the text form, and FromString clamps parsed values before calling
 * Update.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmStartStop(string label, int minValue, int maxValue, string labelStart = "", string labelEnd = "", ParmPreset[]? presets = null, bool userCanChangeMode = true) : IParm
{
	/// <summary>
	/// Matches Mode; Update refreshes it on each change, and every GetValue method calls through
	/// it.
	/// </summary>
	private IntRangeModes.TransitionClass transition = IntRangeModes.GetTransition(IntRangeMode.Locked);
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

	/// <summary>
	/// StartValue and EndValue both begin at minValue in Locked mode.
	/// </summary>
	public int StartValue { get; private set; } = minValue;

	public int EndValue { get; private set; } = minValue;

	public int Minimum { get; } = minValue;

	public int Maximum { get; } = maxValue;

	public string StartLabel { get; } = labelStart;

	public string EndLabel { get; } = labelEnd;

	public IntRangeMode Mode { get; private set; } = IntRangeMode.Locked;

	public double OscillationFrequency { get; private set; } = DefaultFrequency;

	/// <summary>
	/// End minus start as a double, so it is negative for a falling range.
	/// </summary>
	internal double Span => (double)this.EndValue - this.StartValue;

	public double TransitionStart { get; private set; } = DefaultTransitionStart;
	public double TransitionEnd { get; private set; } = DefaultTransitionEnd;

	public const double DefaultFrequency = 2.0;
	public const double DefaultTransitionStart = 0.0;
	public const double DefaultTransitionEnd = 1.0;

	public ParmPreset[] Presets { get; } = presets ?? [];

	public bool UserCanChangeMode { get; } = userCanChangeMode;

	public bool UsesAudio => this.Mode == IntRangeMode.AudioPower;

	/// <summary>
	/// Builds range text with 'R' as separator, e.g. 10 and 50 give "R10R50"; which mode TryParse
	/// assigns to 'R' depends on IntRangeModes.GetMode.
	/// </summary>
	public static string LinearRangeString(int startVal, int endVal)
	{
		return "R" + startVal + "R" + endVal;
	}

	public static bool TryParse(string? stringValue, out int startValue, out int endValue, out double transitionStart, out double transitionEnd, out double freq, out IntRangeMode mode)
	{
		transitionStart = DefaultTransitionStart;
		transitionEnd = DefaultTransitionEnd;

		if (!string.IsNullOrEmpty(stringValue))
		{
			var firstChar = stringValue[0];
			// A leading digit or minus sign means the simple locked form; text like "5x" returns
			// false with both values 0.
			if (char.IsDigit(firstChar) || firstChar == '-')
			{
				mode = IntRangeMode.Locked;
				var parsed = int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out startValue);
				endValue = startValue;
				freq = DefaultFrequency;
				return parsed;
			}

			// Any other first character is both separator and mode code. The fields after it are
			// start, end, transition end, frequency and transition start, and the last three are
			// optional, keeping defaults if missing or unparsable. With separator c,
			// "c10c20c0.50c3.00c0.25" gives start 10, end 20, transition end 0.5, frequency 3 and
			// transition start 0.25.
			var parts = stringValue[1..].Split(firstChar);
			if (parts.Length >= 2 && int.TryParse(parts[0], out startValue) && int.TryParse(parts[1], out endValue))
			{
				// encoded character - determines type of transition
				mode = IntRangeModes.GetMode(firstChar);

				// AllowDecimalPoint accepts no sign, so a negative field leaves the default.
				if (parts.Length > 2 && double.TryParse(parts[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var tempTransEnd))
				{
					transitionEnd = tempTransEnd;
				}

				freq = DefaultFrequency;
				if (parts.Length > 3 && double.TryParse(parts[3], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var tempFreq))
				{
					freq = tempFreq;
				}

				if (parts.Length > 4 && double.TryParse(parts[4], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var tempTransStart))
				{
					transitionStart = tempTransStart;
				}

				return true;
			}
		}

		// Reached for empty text or fewer than two integer fields; the result is false with Locked
		// mode and zeros.
		mode = IntRangeMode.Locked;
		startValue = endValue = 0;
		freq = DefaultFrequency;
		return false;
	}

	public void FromString(string? stringValue)
	{
		// When parsing fails, nothing changes and no event fires.
		if (TryParse(stringValue, out var startValue, out var endValue, out var transitionStart, out var transitionEnd, out var freq, out var mode))
		{
			var start = ClampedValue(startValue);
			var end = ClampedValue(endValue);
			// Transition points are fractions kept within 0..1, and frequency is held at 0.01 or
			// more.
			transitionStart = Math.Clamp(transitionStart, 0.0, 1.0);
			transitionEnd = Math.Clamp(transitionEnd, 0.0, 1.0);
			freq = Math.Max(0.01, freq);

			this.Update(mode, start, end, transitionStart, transitionEnd, freq);
		}
	}

	public override string ToString()
	{
		return Serialize(Mode, StartValue, EndValue, TransitionStart, TransitionEnd, OscillationFrequency);
	}

	public static string Serialize(IntRangeMode mode, int startValue, int endValue, double transStart, double transEnd, double freq)
	{

		var transition = IntRangeModes.GetTransition(mode);
		var sep = transition.EncodingChar.ToString(CultureInfo.InvariantCulture);
		// Locked mode writes only the start value, the plain number TryParse accepts. Other modes
		// write five fields, with two decimals for the fractional ones; start 10, end 20 and the
		// defaults give "c10c20c1.00c2.00c0.00" for separator c.
		return mode == IntRangeMode.Locked ? startValue.ToString(CultureInfo.InvariantCulture) : sep + startValue + sep + endValue + sep + transEnd.ToString("0.00", CultureInfo.InvariantCulture) + sep + freq.ToString("0.00", CultureInfo.InvariantCulture) + sep + transStart.ToString("0.00", CultureInfo.InvariantCulture);
	}

	public int GetValue(IRenderTime renderParms)
	{
		return this.transition.GetValue(this, renderParms);
	}


	public double GetValueDouble(IRenderTime renderParms)
	{
		return this.transition.GetValueDouble(this, renderParms);
	}

	public double GetValue01(IRenderTime renderParms)
	{
		// Maps the current value into 0..1 of the Minimum..Maximum bounds, e.g. 50 with bounds
		// 0..200 gives 0.25.
		return (this.transition.GetValueDouble(this, renderParms) - this.Minimum) / (this.Maximum - this.Minimum);
	}

	public float GetValueF(IRenderTime renderParms)
	{
		return (float)this.transition.GetValueDouble(this, renderParms);
	}

	/// <summary>
	/// Resets transition points and frequency to their defaults along with the value.
	/// </summary>
	public void SetLockedValue(int newValue)
	{
		this.Update(IntRangeMode.Locked, newValue, newValue, DefaultTransitionStart, DefaultTransitionEnd, DefaultFrequency);
	}

	public void SetLinearMode(int newStartValue, int newEndValue)
	{
		// Start and end are clamped to the bounds; the oscillation variant below clamps them too
		// but passes frequency through unchanged.
		this.Update(IntRangeMode.Linear, this.ClampedValue(newStartValue), this.ClampedValue(newEndValue), DefaultTransitionStart, DefaultTransitionEnd, DefaultFrequency);
	}

	public void SetOscillationMode(double frequency, int newStartValue, int newEndValue)
	{
		this.Update(IntRangeMode.SineWave, this.ClampedValue(newStartValue), this.ClampedValue(newEndValue), DefaultTransitionStart, DefaultTransitionEnd, frequency);
	}

	public void Update(int newStart, int newEnd, double transStart, double transEnd, double oscFreq)
	{
		this.Update(this.Mode, newStart, newEnd, transStart, transEnd, oscFreq);
	}

	public void Update(IntRangeMode newMode, int newStart, int newEnd, double transStart, double transEnd, double oscFreq = DefaultFrequency)
	{
		// Doubles count as equal within 0.0001, so tiny floating-point differences raise no event.
		if (this.Mode == newMode &&
		    this.StartValue == newStart &&
		    this.EndValue == newEnd &&
		    Math.Abs(this.TransitionStart - transStart) <= 0.0001 &&
		    Math.Abs(this.TransitionEnd - transEnd) <= 0.0001 &&
		    Math.Abs(this.OscillationFrequency - oscFreq) <= 0.0001)
		{
			return;
		}

		this.Mode = newMode;
		this.transition = IntRangeModes.GetTransition(newMode);

		// setting end to start makes text editing easier
		// also allows anyone editing sequence files manually to use a "simple" format
		if (newMode == IntRangeMode.Locked)
		{
			newEnd = newStart;
		}

		this.StartValue = newStart;

		this.EndValue = newEnd;

		this.TransitionStart = transStart;

		this.TransitionEnd = transEnd;

		this.OscillationFrequency = oscFreq;

		this.ValueChanged?.Invoke(this, EventArgs.Empty);

	}

	[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
	private int ClampedValue(int newValue)
	{
		// Bounds a value to Minimum..Maximum, e.g. 250 with bounds 0..200 becomes 200.
		return Math.Clamp(newValue, this.Minimum, this.Maximum);
	}
}
