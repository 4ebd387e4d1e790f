/*
 * Declares SuperStar options: DMX addressing packing, wrap-around type, track orientation, effect
 * kinds and tail styles.
 */
namespace ZenriVel.Sequence.SuperStar;

public enum DMXAddressingSchemeEnum
{
    TIGHTLY_PACKED,
    SEMI_PACKED,
    NOT_PACKED
}

/// <summary>
/// INVALID is -1, so NONE is 0 and is the default value; the same holds for ORIENTATION_HORIZONTAL
/// below.
/// </summary>
public enum WrapAroundTypeEnum
{
    INVALID = -1,
    NONE,
    SIDE
}

public enum TrackAttrsOrientationEnum
{
    ORIENTATION_INVALID = -1,
    ORIENTATION_HORIZONTAL,
    ORIENTATION_VERTICAL
}

public enum RallerexEffect
{
    Intensity,
    Shimmer,
    Twinkle,
    Macro
};

public enum TailEffectStyle
{
    Normal,
    Shimmer,
    Twinkle
};
