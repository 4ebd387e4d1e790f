/*
 * Holds four integer points as a parameter that round-trips through a slash-separated text form.
 * SetPoints and FromString are the two ways to change the points, and both raise ValueChanged so
 * listeners see the new values. ToString writes the same eight-number layout that FromString
 * reads, and both use invariant culture.
 */
using System;
using System.Globalization;
using System.Text;
using ZenriVel.DotNetShared.TreeViewAdvModel;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmMorphPoints : IParm
{
	const char Separator = '/';

	public SKPointI PointA { get; private set; }
	public SKPointI PointB { get; private set; }
	public SKPointI PointC { get; private set; }
	public SKPointI PointD { get; private set; }

	/// <summary>
	/// Builds a fresh MorphPoints on each read, with A and B as the first line's ends and C and D
	/// as the second line's; changing the result does not change this parameter.
	/// </summary>
	public MorphPoints MorphPoints => new(PointA, PointB, PointC, PointD);

	public event EventHandler? ValueChanged;

	public bool UsesAudio => false;

	public void SetPoints(MorphPoints morphPoints)
	{
		// Raises ValueChanged only when at least one point differs, so repeated identical sets
		// stay silent.
		if (this.PointA != morphPoints.Line1A ||
		    this.PointB != morphPoints.Line1B ||
		    this.PointC != morphPoints.Line2C ||
		    this.PointD != morphPoints.Line2D)
		{
			this.PointA = morphPoints.Line1A;
			this.PointB = morphPoints.Line1B;
			this.PointC = morphPoints.Line2C;
			this.PointD = morphPoints.Line2D;
			this.ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
	public void FromString(string stringValue)
	{
		if (string.IsNullOrEmpty(stringValue))
		{
			return;
		}

		// Expects x and y of A, B, C and D in that order, e.g. "0/0/100/0/0/50/100/50" gives A
		// (0,0), B (100,0), C (0,50) and D (100,50).
		var split = stringValue.Split(Separator);

		// Any other count of parts leaves the points untouched and raises no event.
		if (split.Length != 8)
		{
			return;
		}

		var valueParts = new int[split.Length];

		for (var i = 0; i < valueParts.Length; i++)
		{
			// A part that fails to parse keeps the 0 from the fresh array, so "1/x/..." sets A.Y
			// to 0.
			if (int.TryParse(split[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var temp))
			{
				valueParts[i] = temp;
			}
		}

		this.PointA = new SKPointI(valueParts[0], valueParts[1]);
		this.PointB = new SKPointI(valueParts[2], valueParts[3]);
		this.PointC = new SKPointI(valueParts[4], valueParts[5]);
		this.PointD = new SKPointI(valueParts[6], valueParts[7]);

		// Fires even when the parsed points equal the current ones, unlike SetPoints.
		this.ValueChanged?.Invoke(this, EventArgs.Empty);
	}

	public override string ToString()
	{
		var sb = new StringBuilder();
		sb.Append(this.PointA.X.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointA.Y.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointB.X.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointB.Y.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointC.X.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointC.Y.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointD.X.ToString(CultureInfo.InvariantCulture));
		sb.Append(Separator);
		sb.Append(this.PointD.Y.ToString(CultureInfo.InvariantCulture));

		return sb.ToString();
	}
}
