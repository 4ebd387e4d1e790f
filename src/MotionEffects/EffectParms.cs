namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// A whole effect spec: the effect, its parameter texts and its palette. Two specs are equal when
/// all three are.
/// </summary>
public sealed class EffectParms(EffectInfo effect, string[] parms, string palette) : IEquatable<EffectParms>
{
    private readonly string[] parms = (string[])parms.Clone();

    public EffectInfo Effect { get; } = effect;

    public string PaletteString { get; } = palette;

    public string[] GetEffectParameters() => (string[])parms.Clone();

    public bool Equals(EffectParms? other) =>
        other != null && Effect == other.Effect && PaletteString == other.PaletteString && parms.SequenceEqual(other.parms);

    public override bool Equals(object? obj) => Equals(obj as EffectParms);

    public override int GetHashCode() => HashCode.Combine(Effect, PaletteString, parms.Length);
}
