namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// An effect that renders through IRenderParms into a result of its own; Render(EffectBufferClass)
/// bridges it to the buffer EffectsAndBuffer drives.
/// </summary>
public abstract class EffectBaseRALLEREX : EffectBase
{
    private RenderTime? renderTime;
    private RenderParms? renderParms;

    public virtual bool TakeBrightestFrame => false;

    public virtual bool UsesAudio => GetParmsStorage().Any(parm => parm.UsesAudio);

    public abstract IRenderResult? Render(IRenderParms renderParms, CancellationToken token);

    /// <summary>
    /// Copies the buffer's size, timing, audio and palette into the render parameters, renders, and
    /// copies the result back into the buffer; a null result leaves the buffer clear.
    /// </summary>
    public override void Render(EffectBufferClass buffer)
    {
        if (renderTime == null || renderParms == null || renderTime.FullWidth != buffer.Width || renderTime.FullHeight != buffer.Height)
        {
            renderTime = new RenderTime(buffer.Width, buffer.Height);
            renderParms = new RenderParms(renderTime);
        }

        renderTime.SetTickRange(buffer.StartTick, buffer.StartTick + buffer.ExpectedTicks);
        renderTime.AbsoluteTick = buffer.AbsoluteTick;
        renderTime.AudioData = buffer.AudioData;
        renderParms.String2Palette(buffer.Palette2String());

        var result = Render(renderParms, CancellationToken.None);
        buffer.Clear();
        if (result == null)
        {
            return;
        }

        // Both sides put y = 0 at the bottom.
        for (var y = 0; y < buffer.Height; y++)
        {
            for (var x = 0; x < buffer.Width; x++)
            {
                buffer.SetColor(x, y, result.GetPreMultColor(x, y));
            }
        }
    }

    /// <summary>
    /// The parameters a thumbnail shows the effect with.
    /// </summary>
    public virtual void SetThumbnailParms()
    {
        ResetParms();
    }

    /// <summary>
    /// Called once the effect's parameters are shown, so it can follow their changes.
    /// </summary>
    public virtual void OnUICreated()
    {
    }

    protected virtual void DisconnectEvents()
    {
    }

    public override void Dispose()
    {
        DisconnectEvents();
        base.Dispose();
    }

    /// <summary>
    /// Effect time since this effect's previous render: one tick on the first render after a reset
    /// or when time went back, 0 when the same time is rendered again.
    /// </summary>
    protected int GetMillisecondsSinceLastRender(IRenderTime time)
    {
        var last = lastRenderTime;
        lastRenderTime = time.EffectTime;
        return last == null || time.EffectTime < last ? EffectConstants.TimerMilliseconds : time.EffectTime - last.Value;
    }
}
