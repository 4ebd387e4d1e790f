namespace ZenriVel.Sequence;

/// <summary>
/// How EffectsAndBufferMix combines its left and right effects.
/// </summary>
public enum MixType
{
    Mix_Average,
    Mix_Overlay,
    Mix_Alpha_Blend,
    Mix_Rt_Hides_Lt,
    Mix_Rt_Reveals_Lt,
    Mix_Maximum,
    Mix_Bottom_Top,
    Mix_Left_Right,
    Mix_Vcenter_Edges,
    Mix_Hcenter_Edges,
    Mix_Center_Edges,
    Mix_Odd_Even_Columns,
    Mix_Odd_Even_Rows,
    Overlay_From_Top,
    Overlay_From_Bottom,
    Overlay_From_Left,
    Overlay_From_Right,
    Dissolve_Bottom_Top,
    Dissolve_Left_Right,
    Dissolve_Blocks,
}

public enum MixBrightnessMode
{
    manual,
    strobe,
    blink_in_unison,
    fade_in_and_out,
}

public enum MixChannel
{
    left,
    right,
    mixed,
}

/// <summary>
/// A whole grid effect: the mix settings and the two effect specs.
/// </summary>
public record EffectMixParms(MixType MixType, string MixPercent, string Sparkle, MixBrightnessMode BrightnessMode, int Brightness, EffectParms Effect0, EffectParms Effect1);
