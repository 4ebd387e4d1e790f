namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// An effect that draws into an EffectBufferClass; EffectsAndBuffer holds one of each kind.
/// </summary>
public abstract class EffectBase : IDisposable
{
    /// <summary>
    /// Effect time of the last render; null until the first render after a reset.
    /// </summary>
    private protected int? lastRenderTime;

    /// <summary>
    /// The frame of the effect that best shows it in a thumbnail.
    /// </summary>
    public virtual int RecommendedThumbnailFrame => 1;

    /// <summary>
    /// How many palette colours the effect reads.
    /// </summary>
    public virtual int MaxColorsUsed => 6;

    public abstract void Render(EffectBufferClass buffer);

    /// <summary>
    /// Starts the effect over; newEffect tells whether the effect kind changed.
    /// </summary>
    public void ResetState(bool newEffect)
    {
        lastRenderTime = null;
        ResetStateInner();
    }

    public abstract void ResetParms();

    public abstract void ReleaseResources();

    public abstract object?[]? GetParmsUI();

    /// <summary>
    /// The saved parameters, in the order of their text.
    /// </summary>
    protected abstract IParm[] GetParmsStorage();

    protected virtual void ResetStateInner()
    {
    }

    public string[] Parms2String() => GetParmsStorage().Select(parm => parm.ToString()).ToArray();

    /// <summary>
    /// Texts beyond the effect's parameters are ignored; parameters beyond the texts keep their
    /// values.
    /// </summary>
    public void String2Parms(string[] parms)
    {
        var storage = GetParmsStorage();
        for (var i = 0; i < storage.Length && i < parms.Length; i++)
        {
            storage[i].FromString(parms[i]);
        }
    }

    public virtual void Dispose()
    {
        ReleaseResources();
    }

    /// <summary>
    /// A path below the current directory is kept relative to it, so saved effects move with
    /// their folder; other paths and embedded image names stay as they are.
    /// </summary>
    public static string GetRelativePath(string? path)
    {
        if (string.IsNullOrEmpty(path) || EffectConstants.IsEmbbedFileReference(path))
        {
            return path ?? string.Empty;
        }

        var relative = Path.GetRelativePath(Environment.CurrentDirectory, Path.GetFullPath(path));
        return relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) || Path.IsPathRooted(relative) ? path : relative;
    }

    public static string GetFullPath(string? path) =>
        string.IsNullOrEmpty(path) || EffectConstants.IsEmbbedFileReference(path) ? path ?? string.Empty : Path.GetFullPath(path);
}
