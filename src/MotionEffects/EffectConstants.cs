namespace ZenriVel.Sequence.MotionEffects;

public static class EffectConstants
{
    /// <summary>
    /// Length of one tick of the effect timer.
    /// </summary>
    public const int TimerMilliseconds = 50;

    /// <summary>
    /// Images kept embedded in ImageCache are named with this prefix; no file stands behind them.
    /// </summary>
    public const string EmbeddedFilePrefix = "embedded:";

    public static bool IsEmbbedFileReference(string? name) => name != null && name.StartsWith(EmbeddedFilePrefix, StringComparison.Ordinal);
}
