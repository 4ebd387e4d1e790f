/*
 * Builds a morph animation as a list of line segments that sweep from one pair of end points to
 * another, then draws it either as a single bitmap frame or as timed pixel elements for a
 * sequence. MorphScene.Create walks ElementsSize steps. At each step it picks the segment's end
 * points along the two outer paths, fills in the pixels between them, and gives the segment a lit
 * interval from an acceleration-distorted time table plus colors interpolated across the steps.
 * ToBitmap lights a segment's points with its head color while the frame time lies in that
 * interval, then fades them between the ramp's start and end colors for Ramp.TimeExt afterwards.
 * ToChannelElements hands the same head and tail intervals to a TimeSliceMaster for each point
 * after clipping to the layout, and RGBWColorType holds the 0–100 channel values all of these
 * paths use.
 */
using ZenriVel.Sequence.MotionEffects;
using SkiaSharp;
using System.Collections.Immutable;
using System.Drawing;
using System.Numerics;
using static ZenriVel.Sequence.SuperStar.SuperStarRenderer;

namespace ZenriVel.Sequence.SuperStar
{
	/// <summary>
	/// Instances come only from Create, which fills the element list in step order; both renderers
	/// do nothing when MorphPlan.IsVisEffect is set.
	/// </summary>
	public class MorphScene
	{
		/// <summary>
		/// Backing store for MorphElements; the read-only wrapper made in the constructor is a live
		/// view, so elements added later through AddElement show up in it.
		/// </summary>
		private readonly List<MorphElementType> morphElements = [];

		private MorphScene(MorphPlanType morphPlan)
		{
			MorphPlan = morphPlan;
			MorphElements = morphElements.AsReadOnly();
		}

		public MorphPlanType MorphPlan { get; }
		public IReadOnlyList<MorphElementType> MorphElements { get; }

		/// <summary>
		/// Produces one element per ElementsSize step. The head lengths set how many consecutive
		/// elements overlap in time at the start and at the end, and interpArray maps step indexes
		/// to times between StartTime and EndTime.
		/// </summary>
		public static MorphScene Create(MorphPlanType morphPlan)
		{
			int nbrState1HeadPts = morphPlan.State1.HeadLen;
			int nbrState2HeadPts = morphPlan.State2.HeadLen;

			// if entire state1 and state2 heads are to be shown at beginning of animation then
			// adjust state1 and state 2 head lengths to fit within available ElementsSize pixels.
			if (morphPlan.ShowEntireHeadAtStart)
			{
				// Clamping keeps a head from asking for more elements than the scene has; e.g.
				// HeadLen 15 with ElementsSize 10 becomes 10.
				if (nbrState1HeadPts > morphPlan.ElementsSize)
				{
					nbrState1HeadPts = morphPlan.ElementsSize;
				}
				if (nbrState2HeadPts > morphPlan.ElementsSize)
				{
					nbrState2HeadPts = morphPlan.ElementsSize;
				}
			}
			else
			{
				// if the state1 head length is longer than the available elements size then
				// adjust the state1 head length to fit within available ElementsSize pixels.
				if (nbrState1HeadPts > morphPlan.ElementsSize)
				{
					// Only the state1 head is clamped here; an over-long state2 head is handled
					// later by the proportional branch of state2HeadEndTimeDelay.
					nbrState1HeadPts = morphPlan.ElementsSize;
				}
			}

			// Positive when the head grows from state1 to state2 and negative when it shrinks; its
			// sign picks the rounding direction in the share calculations below.
			int state2HeadDelta = nbrState2HeadPts - nbrState1HeadPts;

			int nbrSteps;
			bool adjustStart = false;
			int nbrActiveStartSteps = nbrState1HeadPts;
			// With the entire head shown at start, the first elements share time slots, so the
			// table needs fewer steps; e.g. ElementsSize 10 with heads 4 and 2 gives
			// nbrActiveStartSteps 2 and nbrSteps 9.
			if (morphPlan.ShowEntireHeadAtStart)
			{
				if (nbrState2HeadPts < nbrActiveStartSteps)
				{
					// then H2 head points occur within "entire" H1 head points
					// so use the entire H1 head points count for the start count
					adjustStart = true;
					nbrActiveStartSteps = nbrState2HeadPts;
				}
				nbrSteps = morphPlan.ElementsSize - nbrActiveStartSteps + 1;
			}
			else
			{
				// Otherwise there is one step per element, and element i starts at interpArray[i].
				nbrSteps = morphPlan.ElementsSize;
			}
			// The table holds nbrSteps + 1 entries so both ends are present; index nbrSteps is the
			// last time slot.
			int nbrInterpSteps = nbrSteps + 1;

			int[] interpArray = new int[nbrInterpSteps];

			MorphScene morphScene = new(morphPlan);

			int start = morphPlan.StartTime;
			int total = morphPlan.EndTime - start;

			for (int i = 0; i < nbrInterpSteps; i++)
			{
				int distortion = Acceleration.Instance.GetTimeDistortion(morphPlan.Acceleration, i, nbrSteps, 1);
				// The distortion is taken as thousandths of the StartTime–EndTime span; e.g. start
				// 0, end 500 and distortion 250 give 125. Multiplying before dividing keeps
				// precision, so total times the distortion must fit in an int.
				interpArray[i] = start + total * distortion / 1000;
			}

			// Used only without ShowEntireHeadAtStart, for late elements whose lit interval would
			// run past the end of the table: such an element stays lit for this long after its
			// start.
			int state2HeadEndTimeDelay = 0;
			if (!morphPlan.ShowEntireHeadAtStart)
			{
				// The delay is the time covered by the last nbrState2HeadPts steps; e.g. 11
				// entries and head 3 give interpArray[10] − interpArray[7]. When the state2 head
				// is longer than the table, the whole span is instead scaled by head /
				// ElementsSize.
				int postAtIndex = (interpArray.Length - 1) - nbrState2HeadPts;
				if (postAtIndex >= 0)
				{
					state2HeadEndTimeDelay = interpArray[interpArray.Length - 1] - interpArray[postAtIndex];
				}
				else
				{
					state2HeadEndTimeDelay = (interpArray[interpArray.Length - 1] - interpArray[0]) * nbrState2HeadPts / morphPlan.ElementsSize;
				}
			}

			// The two outer paths: each element's point1 is taken from the first and its point2
			// from the second, each running from its state1 position to its state2 position.
			List<MorphPoint> morphPoints1 = GetLinePoints(morphPlan.State1.Point1, morphPlan.State2.Point1);
			List<MorphPoint> morphPoints2 = GetLinePoints(morphPlan.State1.Point2, morphPlan.State2.Point2);

			List<MorphPoint> prevPoints = null;

			// Math.Max keeps the divisor at least 1, so a single-element scene maps to index 0
			// instead of dividing by zero.
			int elementsMinus1 = Math.Max(1, morphPlan.ElementsSize - 1);

			for (int i = 0; i < morphPlan.ElementsSize; i++)
			{
				// Rounded proportional index: adding half the divisor before dividing rounds to
				// nearest. E.g. ElementsSize 5 and 9 path points give, for i = 2, (16 + 2) / 4 =
				// 4, the middle point; i = ElementsSize − 1 lands on the last point.
				int index1 = (i * (morphPoints1.Count - 1) + elementsMinus1 / 2) / elementsMinus1;
				int index2 = (i * (morphPoints2.Count - 1) + elementsMinus1 / 2) / elementsMinus1;

				MorphPoint point1 = morphPoints1[index1];
				MorphPoint point2 = morphPoints2[index2];

				// Each segment after the first is filled against the previous one, so one-pixel
				// gaps between consecutive segments get covered; prevPoints then carries the
				// filled list to the next step.
				List<MorphPoint> linePoints = prevPoints == null
					? GetLinePoints(point1, point2)
					: GetFilledLinePoints(point1, point2, prevPoints);

				prevPoints = linePoints;

				int start2;
				int postAt;
				if (morphPlan.ShowEntireHeadAtStart)
				{
					int startIndex;
					if (adjustStart)
					{
						// When the head shrinks inside the head shown at start, the count of
						// elements overlapping element i moves from nbrState1HeadPts toward
						// nbrState2HeadPts once i passes the state1 head, rounded with ±share.
						// E.g. ElementsSize 10 with heads 4 and 2 gives elementsShare 5 and share
						// −2; at i = 9, currNbr 5 gives 4 + (−10 − 2) / 5 = 2 points, so
						// startIndex is 8.
						int elementsShare = morphPlan.ElementsSize - nbrState1HeadPts - 1;
						int share = elementsShare / 2;
						if (state2HeadDelta < 0)
						{
							share = -share;
						}
						int currNbr = i - nbrState1HeadPts;
						if (currNbr < 0)
						{
							currNbr = 0;
						}
						int shareNbrPoints = nbrState1HeadPts;
						if (elementsShare > 0)
						{
							shareNbrPoints += (state2HeadDelta * currNbr + share) / elementsShare;
						}
						startIndex = i - shareNbrPoints + 1;
					}
					else
					{
						// Element i starts head-length steps back, so the first nbrState1HeadPts
						// elements all clamp to index 0 and start together; e.g. head 4 gives
						// index 0 for i = 0..3 and index 1 for i = 4.
						startIndex = i - nbrState1HeadPts + 1;
					}
					if (startIndex < 0)
					{
						startIndex = 0;
					}
					start2 = interpArray[startIndex];

					int postIndex;
					if (adjustStart)
					{
						// Each element ends one slot after its own index; for the last element i +
						// 1 can equal interpArray.Length, which the check below turns into
						// EndTime.
						postIndex = i + 1;
					}
					else {
						// Spreads the end slots across the table so the final nbrState2HeadPts
						// elements all end at the last slot. E.g. ElementsSize 10 with heads 2 and
						// 4 gives elementsShare 7 and share 3: i = 0 gives (9 + 3) / 7 = 1, and
						// every i from 6 on uses index 9.
						int elementsShare = morphPlan.ElementsSize - nbrState2HeadPts + 1;
						int share = elementsShare / 2;
						if (state2HeadDelta < 0)
						{
							share = -share;
						}
						int currNbr = i + 1;
						postIndex = interpArray.Length - 1;
						if (currNbr < elementsShare)
						{
							postIndex = (currNbr * (interpArray.Length - 1) + share) / elementsShare;
						}
					}
					// Past the end of the table, the plan's EndTime is used directly.
					if (postIndex >= interpArray.Length)
					{
						postAt = morphPlan.EndTime;
					}
					else
					{
						postAt = interpArray[postIndex];
					}
				}
				else
				{
					// Element i starts at slot i and stays lit for fadeTime slots. fadeTime is
					// interpolated from the state1 head length at i = 0 to the state2 head length
					// at i = denominator, then rounded.
					int numerator = i;
					int denominator = morphPlan.ElementsSize - nbrState2HeadPts;
					if (denominator < 1)
					{
						denominator = 1;
					}
					start2 = interpArray[i];
					int share = denominator / 2;

					// 999 is large enough to fail the bound check below, which sends the element
					// to the state2HeadEndTimeDelay path. That happens when the state2 head fills
					// all elements or when i is past denominator.
					int fadeTime = 999;

					if (nbrState2HeadPts < morphPlan.ElementsSize)
					{
						if (numerator <= denominator)
						{
							// E.g. ElementsSize 10 with heads 2 and 4 gives denominator 6 and
							// share 3; for i = 3 this is (12 + 12 − 6 + 3) / 6 = 3, so the element
							// ends at interpArray[6].
							fadeTime =
								(
									nbrState1HeadPts * denominator +
									nbrState2HeadPts * numerator - nbrState1HeadPts * numerator +
									share
								) / denominator;
						}
					}
					// ElementsSize is the last table index here. In the example above, i = 6 gives
					// fadeTime 4 and reads index 10, while i = 7 takes the delay path.
					if (numerator + fadeTime <= morphPlan.ElementsSize) //dont go outside of bounds
					{
						postAt = interpArray[i + fadeTime];
					}
					else // fill out the last few bars so that last few bars are filled
					{
						postAt = interpArray[i] + state2HeadEndTimeDelay;
					}
				}

				// Colors are interpolated over nbrSteps − 1 intervals, with 1 as the divisor when
				// there is a single step. Without ShowEntireHeadAtStart this is ElementsSize − 1,
				// so the last element gets exactly the state2 color.
				int nbrNonZeroPixels = nbrSteps - 1;
				if (nbrNonZeroPixels == 0)
				{
					nbrNonZeroPixels = 1;
				}

				int redTotal = morphPlan.State1.Color.Red;
				int redDelta = morphPlan.State2.Color.Red - redTotal;

				int grnTotal = morphPlan.State1.Color.Green;
				int grnDelta = morphPlan.State2.Color.Green - grnTotal;

				int bluTotal = morphPlan.State1.Color.Blue;
				int bluDelta = morphPlan.State2.Color.Blue - bluTotal;

				int witTotal = morphPlan.State1.Color.White;
				int witDelta = morphPlan.State2.Color.White - witTotal;

				int tailRedTotal = morphPlan.Ramp.Color1.Red;
				int tailRedDelta = morphPlan.Ramp.Color2.Red - tailRedTotal;

				int tailGrnTotal = morphPlan.Ramp.Color1.Green;
				int tailGrnDelta = morphPlan.Ramp.Color2.Green - tailGrnTotal;

				int tailBluTotal = morphPlan.Ramp.Color1.Blue;
				int tailBluDelta = morphPlan.Ramp.Color2.Blue - tailBluTotal;

				int tailWitTotal = morphPlan.Ramp.Color1.White;
				int tailWitDelta = morphPlan.Ramp.Color2.White - tailWitTotal;

				// Each channel is start + delta · i / divisor, truncated toward zero and clamped
				// to 0–100 by FromInt; e.g. red going from 0 to 100 over 9 intervals gives 44 at i
				// = 4.
				RGBWColorType colorType
					= RGBWColorType.FromInt
						(
						redTotal + redDelta * i / nbrNonZeroPixels,
						grnTotal + grnDelta * i / nbrNonZeroPixels,
						bluTotal + bluDelta * i / nbrNonZeroPixels,
						witTotal + witDelta * i / nbrNonZeroPixels
						);

				// The same interpolation over the ramp colors; the result is stored on the element
				// as RampColorByLocation.
				RGBWColorType rampColorByLocation
					= RGBWColorType.FromInt
						(
						tailRedTotal + tailRedDelta * i / nbrNonZeroPixels,
						tailGrnTotal + tailGrnDelta * i / nbrNonZeroPixels,
						tailBluTotal + tailBluDelta * i / nbrNonZeroPixels,
						tailWitTotal + tailWitDelta * i / nbrNonZeroPixels
						);

				morphScene.AddElement(linePoints.ToArray(), colorType, rampColorByLocation, start2, postAt);

			}
			return morphScene;
		}

		/// <summary>
		/// Appends without checking times or points; Create calls it once per step, so element
		/// order matches step order.
		/// </summary>
		public void AddElement(MorphPoint[] linePoints, RGBWColorType color, RGBWColorType rampColorByLocation, int startTime, int endTime)
		{
			morphElements.Add(new MorphElementType
			(
				linePoints,
				color,
				rampColorByLocation,
				startTime,
				endTime
			));
		}

		/// <summary>
		/// Draws one frame. Each element paints its tail during [EndTime, EndTime + Ramp.TimeExt)
		/// and its head during [StartTime, EndTime), and points outside clipRect are skipped. Tail
		/// effects are created on first use and kept on each MorphPoint, so their shimmer and
		/// twinkle state carries over between frames.
		/// </summary>
		public void ToBitmap(RgbArrayClass bitmap,
							int timeCSec,
							Random random,
							SKRectI clipRect)
		{
			if (MorphPlan.IsVisEffect)
				return;

			// When this is null, the check below leaves tails as plain color interpolation with no
			// shimmer or twinkle.
			TailParms tailParms = TailParms.GetParms(MorphPlan.Ramp.EffectType, MorphPlan.Ramp.ShimmerSpeed, MorphPlan.Ramp.TwinkleSpeed, false);

			foreach (MorphElementType morphElement in MorphElements)
			{
				// process tails from tail-beginning to end-of-element (inclusive of end-of-element time)
				int tailAge = timeCSec - morphElement.EndTime;
				// These bounds also ensure TimeExt is at least 1, so InterpolateWith never divides
				// by zero here; e.g. TimeExt 100, age 30 and red going from 100 to 0 give 70.
				if (tailAge >= 0 && tailAge < MorphPlan.Ramp.TimeExt)
				{
					RGBWColorType startColor = MorphPlan.Ramp.UseHeadForStartColor ? morphElement.Color : MorphPlan.Ramp.Color1;
					RGBWColorType endColor = MorphPlan.Ramp.UseHeadForEndColor ? morphElement.Color : MorphPlan.Ramp.Color2;
					// render tail points
					foreach (MorphPoint point in morphElement.LinePoints)
					{
						if (clipRect.Contains(point.X, point.Y))
						{
							RGBWColorType swirlRGBW = startColor.InterpolateWith(endColor, tailAge, MorphPlan.Ramp.TimeExt);
							if (tailParms is not null)
							{
								if (point.TailEffect is null)
								{
									point.InitTail(random, tailParms);
								}
								if (point.TailEffect is not null)
								{
									swirlRGBW = point.TailEffect.DoShimmerAndTwinkle(swirlRGBW, tailParms, random);
								}
							}
							// Point Y runs bottom-up, as the bitmap's rows do.
							bitmap.SetColor(point.X, point.Y, swirlRGBW.ToPreMult());
						}
					}

				}

				// process head from head-beginning to head-end (exclusive of end time)
				if (timeCSec >= morphElement.StartTime && timeCSec < morphElement.EndTime)
				{
					// render head points
					foreach (MorphPoint point in morphElement.LinePoints)
					{
						if (clipRect.Contains(point.X, point.Y))
						{
							// Head points get the element's own color with no effect applied.
							bitmap.SetColor(point.X, point.Y, morphElement.Color.ToPreMult());
						}
					}
				}

			}
		}

		/// <summary>
		/// Turns the scene into timed pixel elements on tsm instead of a single frame. For each
		/// point inside the limits it adds a head span [StartTime, EndTime) and a tail span
		/// [EndTime, EndTime + TimeExt) that uses the ramp effect. A layerInfoKey of
		/// LAYER_INFO_KEY_INVALID suppresses both.
		/// </summary>
		public void ToChannelElements
		(
			BaseLayoutType baseLayout,
			CCRModeDMXType ccrModeDMX,
			TimeSliceMaster tsm,
			int layerInfoKey,
			Random random)
		{
			if (MorphPlan.IsVisEffect)
			{
				return;
			}

			int seqRows = baseLayout.layout.nbrOfSeqRows;

			WrapAroundTypeEnum fromWrapAroundType = MorphPlan.WrapAroundType;
			WrapAroundTypeEnum toWrapAroundType = baseLayout.GetWrapAroundType();

			// A SIDE wrap-around plan spans twice the sequence rows in columns.
			if (fromWrapAroundType == WrapAroundTypeEnum.SIDE)
			{
				seqRows *= 2;
			}

			// Default limits are columns [0, seqRows) and rows [0, physicalPixelsPerRibbon); a
			// manual clip rectangle replaces all four through GetClipLimits.
			int maxCol = seqRows;
			int minCol = 0;
			int minRow = 0;
			int maxRow = baseLayout.layout.physicalPixelsPerRibbon;

			bool doWrapAround = true;
			if (MorphPlan.ClipRectangle.ManualClip)
			{
				baseLayout.GetClipLimits(MorphPlan.ClipRectangle, ccrModeDMX, doWrapAround, out minCol, out minRow, out maxCol, out maxRow);
			}

			foreach (MorphElementType morphElement in MorphElements)
			{
				RGBWColorType startColor = MorphPlan.Ramp.UseHeadForStartColor ? morphElement.Color : MorphPlan.Ramp.Color1;
				RGBWColorType endColor = MorphPlan.Ramp.UseHeadForEndColor ? morphElement.Color : MorphPlan.Ramp.Color2;

				// render head and ramp points
				foreach (MorphPoint linePoint in morphElement.LinePoints)
				{
					if (linePoint.X >= minCol && linePoint.X < maxCol && linePoint.Y >= minRow)
					{
						// Without a manual clip, the row limit is rebuilt for each point:
						// FULL_NBR_OF_RIBBON_PIXELS for DMX output outside visualization mode,
						// otherwise the layout's physical pixels per ribbon.
						if (!MorphPlan.ClipRectangle.ManualClip)
						{
							int physicalPixels = baseLayout.layout.physicalPixelsPerRibbon;
							if (!baseLayout.visualizationMode && ccrModeDMX.isDMX)
							{
								physicalPixels = FULL_NBR_OF_RIBBON_PIXELS;
							}
							maxRow = physicalPixels;
						}

						// Points at or past the row limit are dropped, unless the track's pixel
						// multiplier is enabled, in which case they are still rendered.
						if (linePoint.Y >= maxRow)
						{
							if (!baseLayout.trackAttrs.pixelMultiplier.enable)
							{
								continue;
							}
						}

						// A head whose start is not before its end is skipped. Normal style with
						// zero speeds and the same color at both ends gives a steady head color.
						if (morphElement.StartTime < morphElement.EndTime && layerInfoKey != LAYER_INFO_KEY_INVALID)
						{
							// render head
							tsm.RenderPixelElement
							(
								random,
								TailEffectStyle.Normal,
								0,
								0,
								MorphPlan.Transparency,
								false,
								morphElement.Color,
								morphElement.Color,
								morphElement.StartTime,
								morphElement.EndTime,
								linePoint
							);
						}
						// The tail starts exactly where the head ends and uses the ramp effect and
						// the start and end colors chosen above.
						if (MorphPlan.Ramp.TimeExt > 0 && layerInfoKey != LAYER_INFO_KEY_INVALID)
						{
							// render tail
							int tailStart = morphElement.EndTime;
							int tailEnd = morphElement.EndTime + MorphPlan.Ramp.TimeExt;
							tsm.RenderPixelElement
							(
								random,
								MorphPlan.Ramp.EffectType,
								MorphPlan.Ramp.ShimmerSpeed,
								MorphPlan.Ramp.TwinkleSpeed,
								MorphPlan.Transparency,
								false,
								startColor,
								endColor,
								tailStart,
								tailEnd,
								linePoint
							);
						}
					}
				}
			}
		}

		/// <summary>
		/// This returns the points on the line between the two points on the outside of the morph:
		/// state1.point1 to state2.point1 or state1.point2 to state2.point2.
		/// These points are the element's starting points from the beginning of the element's animation time.
		/// The lists of points returned are ordered from point1 to point2 (ascending where ascending depending on point1 and point2).
		/// </summary>
		public static List<MorphPoint> GetLinePoints(MorphPoint point1, MorphPoint point2)
		{
			// Integer Bresenham line: a steep line has X and Y swapped so the loop always steps
			// along the longer axis, which gives max(|dx|, |dy|) + 1 new MorphPoints. E.g. (0,0)
			// to (4,2) yields (0,0), (1,0), (2,1), (3,1), (4,2).
			List<MorphPoint> listPoints = [];
			bool steep = Math.Abs(point2.Y - point1.Y) > Math.Abs(point2.X - point1.X);
			if (steep)
			{
				// Axes are swapped here and swapped back as each point is added.
				point1 = new MorphPoint(point1.Y, point1.X);
				point2 = new MorphPoint(point2.Y, point2.X);
			}
			bool swapped = false;
			if (point1.X > point2.X)
			{
				MorphPoint morphPointTemp = point2;
				point2 = point1;
				point1 = morphPointTemp;
				swapped = true;
			}
			int dx = point2.X - point1.X;
			int dy = Math.Abs(point2.Y - point1.Y);

			// The error term starts at half of dx, so y steps happen midway and each y rounds to
			// the nearest row.
			int er = dx / 2;

			int ystep = point1.Y < point2.Y ? 1 : -1;

			int y = point1.Y;

			for (int x = point1.X; x <= point2.X; x++)
			{
				if (steep)
				{
					listPoints.Add(new MorphPoint(y, x));
				}
				else
				{
					listPoints.Add(new MorphPoint(x, y));
				}

				er -= dy;
				if (er < 0)
				{
					y += ystep;
					er += dx;
				}
			}

			if (swapped)
			{
				// The loop ran upward from the smaller X, so reversing restores the
				// point1-to-point2 order.
				listPoints.Reverse();
			}
			return listPoints;
		}

		/// <summary>
		/// This function returns the points on the line between the two points on the outside of the morph:
		/// state1.point1 to state2.point1 or state1.point2 to state2.point2.
		/// These points are the element's starting or ending points from the ending time (steady state time)
		/// of the element's animation time.
		/// The line points are expanded if necessary for horizontal and
		/// vertical spaces between the point changes.
		/// The lists of points returned are ordered from point1 to point2 (ascending where ascending depending on point1 and point2).
		/// </summary>
		public static List<MorphPoint> GetFilledLinePoints(MorphPoint point1, MorphPoint point2, List<MorphPoint> prevPoints)
		{
			// Starts from the plain line, then checks each of its points against prevPoints across
			// the line's direction: horizontally for steep lines, vertically otherwise. When
			// prevPoints has no point one pixel away but has one two pixels away, the pixel in
			// between is appended; wider gaps stay open.
			List<MorphPoint> linePoints = GetLinePoints(point1, point2);

			// The count is fixed before filling, so appended fill points are never examined
			// themselves and come after the line's own points.
			int nbrConnectingPts = linePoints.Count;

			int deltaX = Math.Abs(point2.X - point1.X);
			int deltaY = Math.Abs(point2.Y - point1.Y);

			bool steep = deltaY > deltaX;

			if (steep)
			{
				// E.g. a line point (5, 3) with a previous point at (7, 3) and none at (6, 3)
				// appends (6, 3). Each search is a linear scan of prevPoints.
				for (int i = 0; i < nbrConnectingPts; i++)
				{
					MorphPoint linePoint = linePoints[i];
					bool found = false;
					int seekValue = linePoint.X + 1;
					foreach (MorphPoint prevPoint in prevPoints)
					{
						if (linePoint.Y == prevPoint.Y && seekValue == prevPoint.X)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						seekValue = linePoint.X + 2;
						foreach (MorphPoint prevPoint in prevPoints)
						{
							if (linePoint.Y == prevPoint.Y && seekValue == prevPoint.X)
							{
								linePoints.Add(new MorphPoint(linePoint.X + 1, linePoint.Y));
							}
						}
					}

					found = false;
					seekValue = linePoint.X - 1;
					foreach (MorphPoint prevPoint in prevPoints)
					{
						if (linePoint.Y == prevPoint.Y && seekValue == prevPoint.X)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						seekValue = linePoint.X - 2;
						foreach (MorphPoint prevPoint in prevPoints)
						{
							if (linePoint.Y == prevPoint.Y && seekValue == prevPoint.X)
							{
								linePoints.Add(new MorphPoint(linePoint.X - 1, linePoint.Y));
							}
						}
					}
				}
			}
			else
			{
				// Shallow lines get the same checks along Y; e.g. a point (4, 2) with a previous
				// point at (4, 0) and none at (4, 1) appends (4, 1).
				for (int i = 0; i < nbrConnectingPts; i++)
				{
					MorphPoint linePoint = linePoints[i];
					bool found = false;
					int seekValue = linePoint.Y + 1;
					foreach (MorphPoint prevPoint in prevPoints)
					{
						if (linePoint.X == prevPoint.X && seekValue == prevPoint.Y)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						seekValue = linePoint.Y + 2;
						foreach (MorphPoint prevPoint in prevPoints)
						{
							if (linePoint.X == prevPoint.X && seekValue == prevPoint.Y)
							{
								linePoints.Add(new MorphPoint(linePoint.X, linePoint.Y + 1));
							}
						}
					}

					found = false;
					seekValue = linePoint.Y - 1;
					foreach (MorphPoint prevPoint in prevPoints)
					{
						if (linePoint.X == prevPoint.X && seekValue == prevPoint.Y)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						seekValue = linePoint.Y - 2;
						foreach (MorphPoint prevPoint in prevPoints)
						{
							if (linePoint.X == prevPoint.X && seekValue == prevPoint.Y)
							{
								linePoints.Add(new MorphPoint(linePoint.X, linePoint.Y - 1));
							}
						}
					}
				}
			}
			return linePoints;
		}
	}

	/// <summary>
	/// One step of the morph: the pixels lit together, the head color, the ramp color for its
	/// position, and the head's lit interval, whose times are compared with ToBitmap's timeCSec.
	/// </summary>
	public record MorphElementType
	(
		MorphPoint[] LinePoints, 
		RGBWColorType Color, 
		RGBWColorType RampColorByLocation, 
		int StartTime, 
		int EndTime
	);

	/// <summary>
	/// A fixed pixel position plus a TailEffect that starts null and is set by InitTail, which
	/// ToBitmap calls the first time the point is drawn as a tail.
	/// </summary>
	public class MorphPoint(int x, int y)
	{
		public int X { get; } = x;
		public int Y { get; } = y;
		public TailEffect TailEffect { get; private set; }

		public void InitTail(Random random, TailParms tailParms)
		{
			TailEffect = new TailEffect(random, tailParms);
		}
	}

	/// <summary>
	/// Channels are kept in 0–100, stored in Bytes in red, green, blue, white order; the SKColor
	/// conversions scale to and from 0–255.
	/// </summary>
	public class RGBWColorType
	{
		public const byte MinValue = 0;
		public const byte MaxValue = 100;

		public const int ByteLength = 4;
		// RGBW

		public static readonly RGBWColorType Empty = new(MinValue);

		public RGBWColorType(byte v = MinValue) : this(v, v, v, v) { }

		/// <summary>
		/// Values above 100 are clamped to 100.
		/// </summary>
		public RGBWColorType(byte red, byte green, byte blue, byte white)
		{
			Bytes = ImmutableArray.Create
				(
				new byte[]
				{
					Math.Clamp(red, MinValue, MaxValue),
					Math.Clamp(green, MinValue, MaxValue),
					Math.Clamp(blue, MinValue, MaxValue),
					Math.Clamp(white, MinValue, MaxValue)
				});
		}

		/// <summary>
		/// Only the length is checked; the values are kept as given, without the 0–100 clamp
		/// applied by the other constructors.
		/// </summary>
		public RGBWColorType(byte[] array)
		{
			if (array.Length != ByteLength)
				throw new ArgumentException("Invalid array length", nameof(array));

			Bytes = ImmutableArray.Create(array);
		}

		public byte Red => Bytes[0];
		public byte Green => Bytes[1];
		public byte Blue => Bytes[2];
		public byte White => Bytes[3];
		public bool IsZero => Bytes.All(b => b == 0);
		public ImmutableArray<byte> Bytes { get; }

		public RGBWColorType WithWhite(byte white) => new(Red, Green, Blue, white);

		public RGBWColorType Clone() => new(Red, Green, Blue, White);

		/// <summary>
		/// The SKColor alpha channel is stored as white; e.g. 128 becomes 128 · 100 / 255 = 50.
		/// </summary>
		public static RGBWColorType FromSKColorAlphaWhite(SKColor color) =>
			new(Scale100(color.Red), Scale100(color.Green), Scale100(color.Blue), Scale100(color.Alpha));

		/// <summary>
		/// White is dropped.
		/// </summary>
		public SKColor ToSKColor() => new(Scale255(Red), Scale255(Green), Scale255(Blue));

		public SKColor ToSKColorAlphaWhite() => new(Scale255(Red), Scale255(Green), Scale255(Blue), Scale255(White));

		/// <summary>
		/// White goes first, scaled to 0–255 like the others; e.g. 50 becomes 50 · 255 / 100 = 127.
		/// </summary>
		public PreMultColor ToPreMult() => PreMultColor.FromStdColor(Scale255(White), Scale255(Red), Scale255(Green), Scale255(Blue));

		/// <summary>
		/// Per channel this computes this + (end − this) · numerator / denominator, truncated
		/// toward zero. With 0 ≤ numerator ≤ denominator each result stays between the two colors;
		/// a denominator of 0 throws DivideByZeroException.
		/// </summary>
		public RGBWColorType InterpolateWith(RGBWColorType endColor, int numerator, int denominator)
		{
			byte[] bytes = new byte[ByteLength];
			for (int i = 0; i < ByteLength; i++)
			{
				int deltaPd = (endColor.Bytes[i] - Bytes[i]) * numerator;
				bytes[i] = (byte)(Bytes[i] + (deltaPd / denominator));
			}
			return new RGBWColorType(bytes);
		}

		/// <summary>
		/// Each int is clamped to 0–100 before narrowing to byte, so negative or large
		/// interpolation results cannot wrap.
		/// </summary>
		public static RGBWColorType FromInt(int red, int green, int blue, int white) =>
			new(Clamp100(red), Clamp100(green), Clamp100(blue), Clamp100(white));

		private static byte Clamp100(int value) => (byte)Math.Clamp(value, MinValue, MaxValue);

		/// <summary>
		/// convert from 0-255 to 0-100, return value is 0-100
		/// </summary>
		public static byte Scale100(int value) => Clamp100(value * 100 / 255);

		/// <summary>
		/// convert from 0-100 to 0-255, return value is 0-255
		/// </summary>
		private static byte Scale255(int value) => (byte)Math.Clamp(value * 255 / 100, 0, 255);

		public override string ToString() => $"R={Red} G={Green} B={Blue} W={White}";

	}

	/// <summary>
	/// Shared constants, imported into MorphScene through the static using at the top;
	/// ToChannelElements relies on FULL_NBR_OF_RIBBON_PIXELS and LAYER_INFO_KEY_INVALID.
	/// </summary>
	public class SuperStarRenderer
	{
		public const byte TRANSPARENCY_IS_DEFAULT = 0;
		public const byte TRANSPARENCY_IS_TRANSPARENT = 0;
		public const byte TRANSPARENCY_IS_SEMI_TRANSPARENT = 1;
		public const byte TRANSPARENCY_IS_SOLID = 2;

		public const int SHIMMER_SPEED_MIN = 1;
		public const int SHIMMER_SPEED_MAX = 10;
		public const int SHIMMER_SPEED_DEFAULT = 10;

		public const int TWINKLE_SPEED_MIN = 1;
		public const int TWINKLE_SPEED_MAX = 10;
		public const int TWINKLE_SPEED_DEFAULT = 5;

		public const int CHANNELS_PER_PIXEL = 3;
		public const int CHANNELS_PER_RIBBON = 160;
		public const int FULL_NBR_OF_RIBBON_DMX_PIXELS = 170; // 170 DMX pixels, 510 channels
		public const int FULL_NBR_OF_RIBBON_PIXELS = 50; // 50 pixels, maximum of 150 channels
		public const int FULL_NBR_OF_CCR_DEVICE_TYPE_PIXELS = 170; // DMX controller only

		public const int FULL_NBR_OF_16_CHANNEL_CONTROLLER_CHANNELS = 16;
		public const int FULL_NBR_OF_RALLEREX_CONTROLLER_CHANNELS = 512;
		public const int FULL_NBR_OF_DMX_CONTROLLER_CHANNELS = 512;

		public const int HALF_NBR_OF_RIBBON_PIXELS = 25; // For now, this is the same as HalfRibbon

		public const int DOUBLE_NBR_OF_BULB_PIXELS = 100;
		public const int FULL_NBR_OF_BULB_PIXELS = 50;
		public const int HALF_NBR_OF_BULB_PIXELS = 25;

		public const int LAYOUT_SHAPE_STAR = 6; // star has 5 points, first and last pixel are the same
		public const int LAYOUT_LENGTH_FULL = 0;
		public const int LAYOUT_LENGTH_HALF = 1;

		public const int VIS_CHANNELS_PER_PIXEL = 4;
		public const int VIS_CHANNELS_PER_RIBBON = 200; // standard vis

		/// <summary>
		/// A layerInfoKey equal to this makes ToChannelElements skip both head and tail rendering.
		/// </summary>
		public const int LAYER_INFO_KEY_INVALID = -1;

		}

	/// <summary>
	/// These indicate what _types_ of colors are present in a row of sequence data, which affects how pixel lights are assigned to
	/// rows using a strip.
	/// </summary>
	/// <param name="isCCString">
	/// Whether a CC string is empty
	/// </param>
	/// <param name="hasRGBLights">
	/// Whether a row contains any RGB lights
	/// </param>
	/// <param name="hasNonRGBLights">
	/// Whether a row contains non-RGB Lights
	/// </param>
	/// <param name="hasColors">
	/// What (if any) colors are used in a row
	/// </param>
	public record SeqRowColorAttrType
	(
		bool isCCString,
		bool hasRGBLights,
		bool hasNonRGBLights,
		RGBWColorType hasColors
	);
}
