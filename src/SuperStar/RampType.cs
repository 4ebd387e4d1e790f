namespace ZenriVel.Sequence.SuperStar
{
    /// <summary>
    /// Everything you need to paint a ramp, i.e. two colors and a time.
    /// This type is immutable.
    /// </summary>
    public record RampType(
        RGBWColorType Color1,
        RGBWColorType Color2,
        int TimeExt,
        bool UseHeadForStartColor,
        bool UseHeadForEndColor,
        TailEffectStyle EffectType,
        int ShimmerSpeed,
        int TwinkleSpeed);
}
