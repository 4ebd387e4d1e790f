using System.Text.RegularExpressions;

namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// One kind of effect: its name and how to make one.
/// </summary>
public sealed class EffectInfo(string internalName, Func<EffectBase> create)
{
    public const string NoneName = "None";
    public const string HoldName = "Hold";

    /// <summary>
    /// The effect's class name less "Effect", the key saved effects use.
    /// </summary>
    public string InternalName { get; } = internalName;

    /// <summary>
    /// The words of the name, e.g. "Archimedes Spiral".
    /// </summary>
    public string Description => Regex.Replace(InternalName, "(?<=[a-z])(?=[A-Z])", " ");

    public bool IsNone => InternalName == NoneName;

    public bool IsHold => InternalName == HoldName;

    /// <summary>
    /// A new effect object with its default parameters.
    /// </summary>
    public EffectBase GetInstance()
    {
        var effect = create();
        effect.ResetParms();
        return effect;
    }

    public override string ToString() => InternalName;
}

/// <summary>
/// Every effect kind, keyed by its name.
/// </summary>
public sealed class EffectCollection
{
    private readonly Dictionary<string, EffectInfo> effectTypes = [];

    private EffectCollection()
    {
        NoneInfo = Register<EffectNone>();
        Register<EffectHold>();
        Register<EffectFire>();
        Register<EffectTwinkle>();
        Register<EffectSnowflakes>();
        Register<EffectArchimedesSpiral>();
        Register<EffectAudio>();
        Register<EffectSketch>();
    }

    public static EffectCollection Instance { get; } = new();

    public IReadOnlyDictionary<string, EffectInfo> EffectTypes => effectTypes;

    public EffectInfo NoneInfo { get; }

    private EffectInfo Register<TEffect>() where TEffect : EffectBase, new()
    {
        var info = new EffectInfo(typeof(TEffect).Name["Effect".Length..], () => new TEffect());
        effectTypes.Add(info.ToString(), info);
        return info;
    }
}

public static class EffectFactory
{
    /// <summary>
    /// The None effect, with no parameters and an empty palette.
    /// </summary>
    public static EffectParms EffectNone { get; } = new(EffectCollection.Instance.NoneInfo, [], string.Empty);
}

/// <summary>
/// Draws nothing: the buffer is cleared.
/// </summary>
internal sealed class EffectNone : EffectBase
{
    public override void Render(EffectBufferClass buffer) => buffer.Clear();

    public override void ResetParms()
    {
    }

    public override void ReleaseResources()
    {
    }

    public override object?[]? GetParmsUI() => [];

    protected override IParm[] GetParmsStorage() => [];
}

/// <summary>
/// Leaves the buffer as it is, so the last frame of the effect before it stays.
/// </summary>
internal sealed class EffectHold : EffectBase
{
    public override void Render(EffectBufferClass buffer)
    {
    }

    public override void ResetParms()
    {
    }

    public override void ReleaseResources()
    {
    }

    public override object?[]? GetParmsUI() => [];

    protected override IParm[] GetParmsStorage() => [];
}
