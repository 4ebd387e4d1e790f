namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// A palette entry: its start and end colours and whether the effect uses it.
/// </summary>
public readonly record struct ColorPairChecked(SKColor StartColor, SKColor EndColor, bool IsActive);
