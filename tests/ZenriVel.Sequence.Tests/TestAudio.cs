/*
 * Supplies IAudioEffectData to tests from a generated sine tone instead of real audio. Samples
 * computes a 512-sample window at 8000 Hz starting at the requested millisecond. Power and every
 * spectrum query are derived from that window. Spectra come from a direct DFT, and range queries
 * take the peak magnitude in a frequency range. Nothing is cached, and the pitch queries return
 * the same values as the spectrum queries.
 */
using System.Numerics;

namespace ZenriVel.Sequence.Tests;

/// <summary>
/// Audio data computed from a sine tone the tests make: power is the tone's amplitude measured
/// from its samples, spectra are DFT magnitudes of a window of samples at the asked time.
/// </summary>
internal sealed class TestAudio(double toneHz, double amplitude) : IAudioEffectData
{
    private const int SampleRate = 8000;
    private const int Window = 512;

    /// <summary>
    /// 8000 / 512 gives 15.625 Hz per DFT bin.
    /// </summary>
    public double SpectrogramHzPerBin => (double)SampleRate / Window;

    /// <summary>
    /// The event is created already set, so any wait on it returns at once.
    /// </summary>
    public ManualResetEventSlim FftDataReady { get; } = new(true);

    /// <summary>
    /// A sine of amplitude A has a mean square of A²/2, so doubling it before the root recovers
    /// about A. For example, 0.5 gives back roughly 0.5, since the window holds no whole number of
    /// periods.
    /// </summary>
    public float GetAudioPower(int timeMSec) => (float)Math.Sqrt(2 * Samples(timeMSec).Average(s => s * s));

    public double[] GetAudioSpectrum(int timeMSec, CancellationToken cancellationToken) => Magnitudes(timeMSec);

    public double[] GetAudioSpectrumLog(int timeMSec, int logBinCount, double minFreq, double maxFreq, CancellationToken cancellationToken)
    {
        // Each log-spaced band takes the largest DFT magnitude inside it.
        var magnitudes = Magnitudes(timeMSec);
        var bands = new double[logBinCount];
        for (var band = 0; band < logBinCount; band++)
        {
            // The band edges are geometric. For minFreq 100, maxFreq 1600 and 4 bands they fall at
            // 100, 200, 400, 800 and 1600 Hz.
            var low = minFreq * Math.Pow(maxFreq / minFreq, (double)band / logBinCount);
            var high = minFreq * Math.Pow(maxFreq / minFreq, (double)(band + 1) / logBinCount);
            bands[band] = PeakBetween(magnitudes, low, high);
        }

        return bands;
    }

    public double[] GetAudioPitchLog(int timeMSec, int binCount, double minFreq, double maxFreq, CancellationToken cancellationToken) =>
        GetAudioSpectrumLog(timeMSec, binCount, minFreq, maxFreq, cancellationToken);

    public double[] GetAudioSpectrumLog(int timeMSec, int binCount, double minFreq, double maxFreq, bool usePitch, CancellationToken cancellationToken) =>
        usePitch ? GetAudioPitchLog(timeMSec, binCount, minFreq, maxFreq, cancellationToken) : GetAudioSpectrumLog(timeMSec, binCount, minFreq, maxFreq, cancellationToken);

    public double GetAudioSpectrumPeak(int timeMSec, double minFreq, double maxFreq, CancellationToken cancellationToken) =>
        PeakBetween(Magnitudes(timeMSec), minFreq, maxFreq);

    private double PeakBetween(double[] magnitudes, double low, double high)
    {
        var peak = 0.0;
        for (var bin = 0; bin < magnitudes.Length; bin++)
        {
            var hz = bin * SpectrogramHzPerBin;
            // Ranges are half-open, so a bin on a shared edge falls into only one band. A range
            // holding no bin returns 0.
            if (hz >= low && hz < high)
            {
                peak = Math.Max(peak, magnitudes[bin]);
            }
        }

        return peak;
    }

    private double[] Samples(int timeMSec)
    {
        // This uses integer arithmetic: 10 ms starts at sample 80.
        var first = timeMSec * SampleRate / 1000;
        return Enumerable.Range(first, Window).Select(n => amplitude * Math.Sin(2 * Math.PI * toneHz * n / SampleRate)).ToArray();
    }

    private double[] Magnitudes(int timeMSec)
    {
        var samples = Samples(timeMSec);
        // The 256 bins reach just below the 4000 Hz Nyquist limit. The cost is Window² complex
        // products per call.
        var magnitudes = new double[Window / 2];
        for (var bin = 0; bin < magnitudes.Length; bin++)
        {
            var sum = Complex.Zero;
            for (var n = 0; n < Window; n++)
            {
                // Magnitudes are not normalised, so a tone centred on a bin peaks near amplitude ×
                // 256.
                sum += samples[n] * Complex.FromPolarCoordinates(1, -2 * Math.PI * bin * n / Window);
            }

            magnitudes[bin] = sum.Magnitude;
        }

        return magnitudes;
    }
}
