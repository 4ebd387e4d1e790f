using ZenriVel.DotNetShared.TreeViewAdvModel;

namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// Sketch paths drawn with one style; the paths are the group's child nodes. Its text form is
/// fifteen space-separated fields: the URI-escaped name, then the parameters in GetParms' order.
/// </summary>
public class SketchGroup : Node
{
    public enum CombineMode
    {
        None,
        Morph,
        Append,
    }

    public enum ChaseType
    {
        None,
        Fill_Start_to_End,
        Fill_End_to_Start,
        Fill_Inside_Out,
        Fill_Outside_In,
        Chase_Start_to_End,
        Chase_End_to_Start,
        Chase_Inside_Out,
        Chase_Outside_In,
    }

    public enum ColorPattern
    {
        None,
        Radial,
        Radial_Mirror,
        Linear,
        Linear_Mirror,
        Sweep,
    }

    public string Name { get; set; } = string.Empty;

    public ParmEnum<CombineMode> Combine { get; } = new("Combine");

    public ParmEnum<ChaseType> Chase { get; } = new("Chase");

    public ParmEnum<ColorPattern> Pattern { get; } = new("Color Pattern");

    public ParmEnum<SKStrokeCap> LineCap { get; } = new("Line Cap");

    public ParmBool IsFill { get; } = new("Fill");

    public ParmColors Colors { get; } = new();

    /// <summary>
    /// How far through its paths the group is: the morph position and the chase position.
    /// </summary>
    public ParmStartStop Progress { get; } = new("Progress", 0, 100);

    public ParmStartStop ChaseLength { get; } = new("Chase Length", 0, 100);

    /// <summary>
    /// 0 is one pixel, 100 half the canvas diagonal.
    /// </summary>
    public ParmStartStop StrokeWidth { get; } = new("Stroke Width", 0, 100);

    public ParmStartStop MiterLimit { get; } = new("Miter Limit", 0, 100);

    public ParmStartStop Blur { get; } = new("Blur", 0, 100);

    /// <summary>
    /// Dash and gap lengths in percent of the canvas diagonal.
    /// </summary>
    public ParmStartStop DashOn { get; } = new("Dash On", 0, 100);

    public ParmStartStop DashOff { get; } = new("Dash Off", 0, 100);

    /// <summary>
    /// Negative values run the dashes backwards along the path.
    /// </summary>
    public ParmStartStop DashSpeed { get; } = new("Dash Speed", -50, 50);

    /// <summary>
    /// Where the dashes stand, as a fraction of their cycle; each render moves it by DashSpeed.
    /// </summary>
    public float DashState { get; set; }

    public bool UsesAudio => GetParms().Any(parm => parm.UsesAudio);

    public IEnumerable<SketchPath> Paths => Nodes.OfType<SketchPath>();

    /// <summary>
    /// Fields beyond the group's parameters are ignored; parameters beyond the fields keep their
    /// values.
    /// </summary>
    public static SketchGroup FromString(string text)
    {
        var fields = text.Split(' ');
        var group = new SketchGroup { Name = Uri.UnescapeDataString(fields[0]) };
        var parms = group.GetParms();
        for (var i = 0; i < parms.Length && i + 1 < fields.Length; i++)
        {
            parms[i].FromString(fields[i + 1]);
        }

        return group;
    }

    public override string ToString() => string.Join(' ', GetParms().Select(parm => parm.ToString()).Prepend(Uri.EscapeDataString(Name)));

    private IParm[] GetParms() => [Combine, StrokeWidth, Blur, DashOn, DashOff, Progress, DashSpeed, Chase, Colors, ChaseLength, IsFill, MiterLimit, Pattern, LineCap];
}
