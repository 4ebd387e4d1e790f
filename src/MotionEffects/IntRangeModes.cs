/*
 * Maps each IntRangeMode to a TransitionClass whose delegate computes a value between a range's
 * start and end from the current render time. The static constructor fills ModeArray, indexed by
 * enum value, and then builds Decoder so that a one-character code can be turned back into a mode
 * with GetMode. GetTransition returns the entry that does the calculation. Most curves pass the
 * time ratio through CompressTimeRatio, so the change happens only between TransitionStart and
 * TransitionEnd. The oscillators work from EffectTime and OscillationFrequency instead, and
 * Freq2Acc turns the frequency setting into an exponential base for the slow-start and fast-start
 * curves.
 */
using System;

namespace ZenriVel.Sequence.MotionEffects;

public static class IntRangeModes
{
    /// <summary>
    /// Freq2Acc uses this twice: it multiplies the frequency, and it is the base of the final
    /// power.
    /// </summary>
    public const double FreqScalingFactor = 10;
    /// <summary>
    /// Freq2Acc clamps the scaled frequency between this bound and FreqTrackbarMax.
    /// </summary>
    public const int FreqTrackbarMin = 1;
    public const int FreqTrackbarMax = 50;
    /// <summary>
    /// Damped oscillation multiplies its swing by this raised to the compressed time ratio, so the
    /// swing falls from full at the transition start to 5% at the transition end.
    /// </summary>
    private const double DampingBase = 0.05;

    /// <summary>
    /// Indexed by the integer value of IntRangeMode.
    /// </summary>
    private static readonly TransitionClass[] ModeArray;
    /// <summary>
    /// Indexed by a mode's encoding character and holding the mode's integer value; any character
    /// not used as a code keeps the default 0.
    /// </summary>
    private static readonly int[] Decoder;

    static IntRangeModes()
    {
        // The size 128 means every EncodingChar must be below 128, or the decoder loop below
        // throws.
        Decoder = new int[128];

        // The decoder loop reads every slot, so each enum value from 0 to count-1 needs an entry
        // here.
        ModeArray = new TransitionClass[Enum.GetValues(typeof(IntRangeMode)).Length];
        // Code   Name         Description                                                                                    Use Start Trans    Use End Trans     Use Frequency   GetValueFunc
        ModeArray[(int)IntRangeMode.Locked] = new TransitionClass(' ', "Locked", "The value does not change during the effect", false, false, FreqPurpose.none,(range, _) => range.StartValue);
        // Audio power above 1 is capped, so the result never goes past StartValue + Span.
        ModeArray[(int)IntRangeMode.AudioPower] = new TransitionClass('A', "Audio", "Use the audio waveform amplitude. The start value is used for the lowest volume. The end value is used for the highest volume.",false, false, FreqPurpose.none, (range, buffer) => range.StartValue + Math.Min(1, buffer.CurrentAudioPower) * range.Span);
        ModeArray[(int)IntRangeMode.Linear] = new TransitionClass('R', "Linear", "A linear ramp from start value to end value", true, true, FreqPurpose.none, (range, buffer) => range.StartValue + CompressTimeRatio(range, buffer.TimeRatio) * range.Span );
        ModeArray[(int)IntRangeMode.LinearHold] = new TransitionClass('H', "Linear Hold", "A linear ramp from start value to end value. Holds its value steady from the start transition until the end transition.", true, true, FreqPurpose.none, LinearHoldFunction);
        ModeArray[(int)IntRangeMode.SlowStart] = new TransitionClass('S', "Slow Start", "A curve that stays close to the start value, then quickly moves to the end value.", true, true, FreqPurpose.acceleration, SlowStartFunction);
        ModeArray[(int)IntRangeMode.FastStart] = new TransitionClass('F', "Fast Start", "A curve that quickly moves away from the start value, then slowly tapers to the end value.", true, true, FreqPurpose.acceleration, FastStartFunction);
        // The sine of 0 to π is 0 at both ends and 1 halfway through the transition, so the value
        // peaks at StartValue + Span and comes back.
        ModeArray[(int)IntRangeMode.ReturnSine] = new TransitionClass('B', "Smooth Curve - return to start", "A smooth curve that goes from the start value to the end value, then back to the start value.", true, true, FreqPurpose.none, (range, buffer) => range.StartValue + Math.Sin(CompressTimeRatio(range, buffer.TimeRatio) * Math.PI) * range.Span);
        // The mode switches when the time ratio reaches TransitionEnd; with TransitionEnd 0.5, a
        // ratio of 0.49 gives StartValue and 0.5 gives EndValue.
        ModeArray[(int)IntRangeMode.Step] = new TransitionClass('C', "Step", "Step from the start value to the end value part way through the effect", false, true, FreqPurpose.none,(range, buffer) => Math.Min(1, buffer.TimeRatio) < range.TransitionEnd? range.StartValue :range.EndValue );
        ModeArray[(int)IntRangeMode.SineWave] = new TransitionClass('O', "Oscillate", "Smooth oscillation between the start and end values", false, false, FreqPurpose.frequency, OscillateFunction);
        ModeArray[(int)IntRangeMode.DampedOscillation] = new TransitionClass('D', "Damped Oscillation", "Smooth oscillation between the start and end values, gradually converging on the midpoint", true, true, FreqPurpose.frequency, DampedOscFunction);
        ModeArray[(int)IntRangeMode.ReturnLinear] = new TransitionClass('E', "Linear ramp - return to start", "Ramp from the start value to the end value, then ramp back to the start value", true, true, FreqPurpose.none, SawToothFunction);
        ModeArray[(int)IntRangeMode.TriangleWave] = new TransitionClass('T', "Triangle wave", "Repetitive ramp between the start and end values", false, false, FreqPurpose.frequency, TriangleOscFunction);

        for (var i = 0; i < ModeArray.Length; i++)
        {
            // Each encoding character must be unique; a repeated one would overwrite the earlier
            // mode's decoder entry.
            Decoder[ModeArray[i].EncodingChar] = i;
        }
    }

    /// <summary>
    /// Characters of 128 or above give Locked; characters below 128 that are not mode codes decode
    /// to enum value 0.
    /// </summary>
    public static IntRangeMode GetMode(char code) => code >= Decoder.Length ? IntRangeMode.Locked : (IntRangeMode)Decoder[code];

    /// <summary>
    /// There is no range check; a mode value outside the array throws IndexOutOfRangeException.
    /// </summary>
    public static TransitionClass GetTransition(IntRangeMode mode) => ModeArray[(int)mode];

    /// <summary>
    /// Tells what OscillationFrequency means for a mode: unused, a cycle rate for the oscillators,
    /// or a curve steepness passed through Freq2Acc for the slow-start and fast-start modes.
    /// </summary>
    public enum FreqPurpose
    {
        none,
        frequency,
        acceleration,
    }

    /// <summary>
    /// Pairs a mode's code, display text and flags with the delegate that computes its value.
    /// </summary>
    public class TransitionClass
    {
        private Func<ParmStartStop, IRenderTime, double> GetValueFunc { get; }

        public TransitionClass(char code, string name, string desc, bool usesStartTrans, bool usesEndTrans, FreqPurpose freqPurpose, Func<ParmStartStop, IRenderTime, double> getValueFunc)
        {
            EncodingChar = code;
            Name = name;
            Description = desc;
            UsesStartTransition = usesStartTrans;
            UsesEndTransition = usesEndTrans;
            FreqPurpose = freqPurpose;
            GetValueFunc = getValueFunc;
        }

        public string Name { get; }

        public string Description { get; }

        public bool UsesStartTransition { get; }

        public bool UsesEndTransition { get; }

        public char EncodingChar { get; }

        public FreqPurpose FreqPurpose { get; }

        public double GetValueDouble(ParmStartStop range, IRenderTime renderParms) => GetValueFunc(range, renderParms);
        /// <summary>
        /// Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public int GetValue(ParmStartStop range, IRenderTime renderParms) => Convert.ToInt32(GetValueFunc(range, renderParms));
    }

    public static double Freq2Acc(double freq)
    {
        // For example, freq 2 gives 20, which is inside 1 to 50, then 20/50 = 0.4; freq 0.05 gives
        // 0.5, which clamps to 1, then 0.02.
        var adjFreq = Math.Clamp(freq * FreqScalingFactor, FreqTrackbarMin, FreqTrackbarMax) /FreqTrackbarMax;
        // The result runs from 10^0.08, about 1.2, up to 10^4 = 10000, so it is always above 1 and
        // ExponentionalFunction never divides by zero.
        return Math.Pow(FreqScalingFactor, adjFreq * 4);
    }

    private static double SawToothFunction(ParmStartStop range, IRenderTime buffer)
    {
        var ratio = CompressTimeRatio(range, buffer.TimeRatio);
        // A compressed ratio of 0.25 or 0.75 gives 0.5, and 0.5 gives the peak of 1.
        var effectiveRatio = ratio < 0.5 ? 2 * ratio : 2 * (1 - ratio);
        return range.StartValue + effectiveRatio * range.Span;
    }

    private static double OscillateFunction(ParmStartStop range, IRenderTime buffer)
    {
        // EffectTime / 1000 × frequency counts the cycles elapsed; the π/2 offset makes the cosine
        // 0 at time 0, so the wave starts at the midpoint.
        var phaseAngle = 2 * Math.PI * buffer.EffectTime / 1000 * range.OscillationFrequency + (Math.PI / 2);
        return range.StartValue +(Math.Cos(phaseAngle) * 0.5 + 0.5)* range.Span;
    }

    private static double DampedOscFunction(ParmStartStop range, IRenderTime buffer)
    {
        if (buffer.TimeRatio > range.TransitionStart && buffer.TimeRatio < range.TransitionEnd)
        {
            var phaseAngle = 2 * Math.PI * buffer.EffectTime / 1000 * range.OscillationFrequency + (Math.PI / 2);
            // The cosine swing is scaled by DampingBase raised to the compressed ratio, which is 1
            // at the transition start and 0.05 at its end.
            return range.StartValue+(Math.Cos(phaseAngle) * 0.5 * Math.Pow(DampingBase, CompressTimeRatio(range, buffer.TimeRatio)) + 0.5) * range.Span;
        }
        // Outside the open transition window, the value rests at the midpoint of start and end.
        return (range.StartValue + range.EndValue) / 2;
    }

    private static double TriangleOscFunction(ParmStartStop range, IRenderTime buffer)
    {
        var cycle = buffer.EffectTime / 1000.0 * range.OscillationFrequency;
        // Fraction 0 of a cycle gives StartValue + Span, fraction 0.5 gives StartValue, and
        // fraction 1 gives StartValue + Span again.
        return range.StartValue + Math.Abs(2 * (cycle % 1) - 1)* range.Span;
    }

    private static double SlowStartFunction(ParmStartStop range, IRenderTime buffer) => ExponentionalFunction(range, buffer, Freq2Acc(range.OscillationFrequency));

    /// <summary>
    /// The reciprocal base turns the slow-start curve into its mirror image, which rises fast and
    /// then levels off.
    /// </summary>
    private static double FastStartFunction(ParmStartStop range, IRenderTime buffer) => ExponentionalFunction(range, buffer, 1 / Freq2Acc(range.OscillationFrequency));

    private static double LinearHoldFunction(ParmStartStop range, IRenderTime buffer)
    {
        // For example, with TransitionStart 0.3 and TransitionEnd 0.7: holdSpan is 0.4, rampSpan
        // is 0.6 and startRamp is 0.5. A time of 0.15 gives 0.25, the hold gives 0.5, 0.85 gives
        // 0.75 and 1.0 gives 1.0.
        var holdSpan = Math.Max(0, range.TransitionEnd - range.TransitionStart);
        // The floor of 0.001 avoids dividing by zero when the hold covers the whole effect.
        var rampSpan = Math.Max(.001, 1 - holdSpan);
        var startRamp = range.TransitionStart / rampSpan;
        double valueRatio = startRamp;
        if (buffer.TimeRatio < range.TransitionStart)
        {
            valueRatio = buffer.TimeRatio / rampSpan;
        }

        if (buffer.TimeRatio > range.TransitionEnd)
        {
            valueRatio = (buffer.TimeRatio - range.TransitionEnd) / rampSpan + startRamp;
        }

        return range.StartValue + valueRatio * range.Span;
    }
    
    private static double ExponentionalFunction(ParmStartStop range, IRenderTime buffer, double baseValue)
    {
        // The ratio is 0 at x=0 and 1 at x=1 for any base. With base 100 and x=0.5 it is 9/99,
        // about 0.09; with base 0.01 it is about 0.91.
        var valueRatio = (Math.Pow(baseValue, CompressTimeRatio(range, buffer.TimeRatio)) - 1) / (baseValue - 1);
        return range.StartValue + valueRatio * range.Span;
    }

    /// <summary>
    /// Maps the time ratio onto 0 to 1 across the transition window; for example, start 0.2, end
    /// 0.6 and time 0.4 give 0.5. If start is at or after end, the first two checks catch every
    /// value, so the division is never by zero.
    /// </summary>
    private static double CompressTimeRatio(ParmStartStop range, double timeRatio)
    {
        if (timeRatio <= range.TransitionStart)
        {
            return 0;
        }

        if (timeRatio >= range.TransitionEnd)
        {
            return 1;
        }

        return (timeRatio - range.TransitionStart) / (range.TransitionEnd - range.TransitionStart);
    }
}
