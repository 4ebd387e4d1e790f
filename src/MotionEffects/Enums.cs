/*
 * Declares the option enums that motion effects choose from: single-color draw styles, sketch
 * modes, shape kinds, internal color and rotation modes, and the ways an integer range changes
 * over time.
 */
using System.Reflection;

namespace ZenriVel.Sequence.MotionEffects;

[Obfuscation(Exclude = true)]
public enum SingleColorDrawStyle
{
    solid,
    highlight_center,
    highlight_middle,
    highlight_outer,
    fade_outer_edge,
    fade_inner_outer,
    outline,
}

public enum SketchMode
{
    Smooth,
    Lines,
    Mix,
}

[Obfuscation(Exclude = true)]
public enum Shape
{
    circle, rectangle, diamond, cross, x, triangle, 
    star4, star5, star6, star8,
    hexagon, octagon, heart,
    snowflake, tree, bowtie, bell
}

/// <summary>
/// Internal, so only code in this assembly can name these color modes.
/// </summary>
[Obfuscation(Exclude = true)]
internal enum SimpleColorModes
{
    solid_color,
    highlight_center,
    highlight_radius,
    fade_outer_edge,
    fade_inner_outer,
    two_color_center,
    two_color_radius,
    outline,
    outline_smooth
}

[Obfuscation(Exclude = true)]
internal enum SimpleRotationModes
{
    manual,
    continuous
}

/// <summary>
/// Locked is the first member, so a default-initialized value is Locked.
/// </summary>
public enum IntRangeMode
{
    Locked,
    Linear,            // straight line from old to new
    AudioPower,        // continually changes based on audio power
    SlowStart,         // curve that starts slow
    FastStart,         // opposite of slow start
    ReturnLinear,
    ReturnSine,
    Step,
    SineWave,
    DampedOscillation,
    TriangleWave,
    LinearHold,
}
