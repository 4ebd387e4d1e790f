/*
 * Defines the contracts between motion effect rendering and its inputs: render parameters (size,
 * colors, randomness, time), generic and combo-box parameters, audio data and the rendered pixel
 * grid. Render code reaches audio through a chain, going from IRenderParms.Time to IRenderTime,
 * then through AudioData to IAudioEffectData.
 */
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

public interface IRenderParms
{
    int ColorCount { get; }
    int Width { get; }
    int Height { get; }
    int NumPixels { get; }
    double DiagLen { get; }
    Random ThreadSafeRandom { get; }
    int MaxDimension { get; }
    IRenderTime Time { get;  }

    SKColor GetColor(int colorIdx);
    HSVValue GetHSV(int colorIdx);
    SKColor GetStartColor(int activeColorIndex);
    SKColor GetEndColor(int activeColorIndex);
    SKColor GetTransparentColor(int colorIdx, double alpha01);
    SKColor GetMultiColorBlend(double n, bool circular);
    HSVValue GetRandomHue();
    HSVValue GetColorInRange(HSVValue hsv1, HSVValue hsv2);
    ColorPair GetColorTransition(int activeColorIndex);
}

public interface IParm
{
    // generic interface for any parm.
    bool UsesAudio { get; }
    /// <summary>
    /// Sets the parameter's value from text, and the redeclared ToString gives a text form back.
    /// </summary>
    void FromString(string stringValue);
    string ToString();
}

public interface IParmEnum
{
    // interface for parameters that use a combo box
    object[] EnumStrings { get; }
    string Label { get; }
    bool IsEnabled { get; set; }

    /// <summary>
    /// Both events are nullable, so code raising them must handle the case of no subscribers.
    /// </summary>
    event EventHandler? ValueChanged;
    event EventHandler? IsEnabledChanged;
    /// <summary>
    /// Exchanges the selected value as an integer, alongside EnumStrings for the combo box items.
    /// </summary>
    int ToInt();
    void FromInt(int intValue);
}

public interface IAudioEffectData
{
    // interface that provides audio related data to the render code.
    double SpectrogramHzPerBin { get; }
    /// <summary>
    /// A ManualResetEventSlim stays signaled once set until it is reset, so callers can wait on it
    /// before asking for spectrum data.
    /// </summary>
    ManualResetEventSlim FftDataReady { get; }
    float GetAudioPower(int timeMSec);
    /// <summary>
    /// The spectrum calls take a CancellationToken so a caller can abandon a long computation.
    /// </summary>
    double[] GetAudioSpectrum(int timeMSec, CancellationToken cancellationToken);
    double[] GetAudioSpectrumLog(int timeMSec, int logBinCount, double minFreq, double maxFreq, CancellationToken cancellationToken);
    double[] GetAudioPitchLog(int timeMSec, int binCount, double minFreq, double maxFreq, CancellationToken cancellationToken);
    /// <summary>
    /// Overload of the log spectrum call that adds a usePitch switch and keeps the same time, bin
    /// count and frequency range arguments.
    /// </summary>
    double[] GetAudioSpectrumLog(int timeMSec, int binCount, double minFreq, double maxFreq, bool usePitch, CancellationToken cancellationToken);
    double GetAudioSpectrumPeak(int timeMSec, double minFreq, double maxFreq, CancellationToken cancellationToken);
}

public interface IRenderResult
{
    /// <summary>
    /// Returns the premultiplied color at pixel x, y of a Width by Height result.
    /// </summary>
    PreMultColor GetPreMultColor(int x, int y);
    int Width { get; }
    int Height { get; }
    void Clear();
}

public interface IRenderTime
{
    int EffectTime { get; }
    int SequenceTime { get; }
    IAudioEffectData AudioData { get; }
    float CurrentAudioPower { get; }
    int EffectDuration { get; }
    double TimeRatio { get; }
}
