using System;
using System.Collections.Generic;

using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;

using System.Linq;
using ZenriVel.Sequence.MotionEffects;
using System.Xml.Linq;

namespace ZenriVel.Sequence
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public sealed class EffectsAndBuffer : IDisposable
    {
        // This is redundant with EffectCollection.  But each EffectAndBuffer has its own set of Effects so that if the value of any
        // stateful parameter has changed (e.g. the X, Y, Z's of an Ornament), it is self contained and doesn't impact the next effect.
        // An alternative could be to force a "ResetParms()" any time a new effect was chosen, but this is simpler.
        private readonly Dictionary<string, EffectBase> effects = new ();
        private readonly object drawLock = new();

        private Dictionary<string, EffectParms> cachedEffectParms;

        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        private EffectBufferClass effectBuffer;

        public event EventHandler BufferChanged;
        public event EventHandler EffectChanged;

        private EffectParms cachedPreDuplicate;
        private EffectParms lastEffectSpec;
        private int lastEffectSpecEndTick = -1;

        public EffectsAndBuffer() : this(null)
        {
        }

        public EffectsAndBuffer(EffectBufferClass newBuffer)
        {
            _logger = LogUtils.Instance.LogFactory?.CreateLogger<EffectsAndBuffer>();

            foreach (KeyValuePair<string, EffectInfo> keyValue in EffectCollection.Instance.EffectTypes)
            {
                // Each instance owns its own effect objects, one per registered type, so stateful
                // parameters never leak between instances.
                effects.Add(keyValue.Key, keyValue.Value.GetInstance());
            }

            MakeEffectBuffer(newBuffer, out effectBuffer);
            CurrentEffectInfo = EffectCollection.Instance.NoneInfo;
            // Assumes the None info's ToString key is registered in EffectTypes; otherwise the
            // indexer throws.
            CurrentEffectObj = effects[CurrentEffectInfo.ToString()];
            EffectBuffer.SetTiming(0, 0);

            lastEffectSpec = EffectFactory.EffectNone;

            CurrentEffectObj.ResetState(true);
        }

        private static void MakeEffectBuffer(EffectBufferClass newBuffer, out EffectBufferClass buffer)
        {
            // A null buffer is replaced with a 1x1 buffer so EffectBuffer is never null.
            buffer = newBuffer ?? new EffectBufferClass(1, 1);
        }

        public EffectInfo CurrentEffectInfo { get; private set; }

        public EffectBase CurrentEffectObj { get; private set; }
        
        public EffectBufferClass EffectBuffer => effectBuffer;

        public bool CacheEffectParameters
        {
            get => cachedEffectParms != null;
            set
            {
                if (value)
                {
                    // Turning caching on again keeps any existing entries; turning it off discards
                    // them all.
                    cachedEffectParms ??= new Dictionary<string, EffectParms>();
                }
                else
                {
                    cachedEffectParms = null;
                }
            }
        }

        public bool IsNone => CurrentEffectInfo.IsNone;

        public void SetBuffer(EffectBufferClass newBuffer)
        {
            lock (drawLock)
            {
                MakeEffectBuffer(newBuffer, out effectBuffer);
            }

            // Raised outside the lock so handlers cannot deadlock against Render.
            OnBufferChanged(EventArgs.Empty);
        }

        /// <summary>
        /// This combines the effect parm and the palette into a dedicated object that
        /// fully describes the current state of the effect and buffer.
        /// </summary>
        /// <returns></returns>
        public EffectParms GetEffectParms()
        {
            return new EffectParms(CurrentEffectInfo, CurrentEffectObj.Parms2String(), EffectBuffer.Palette2String());
        }

        public void Render(int absoluteTick, IAudioEffectData audioEffectData)
        {
            // A zero-height or zero-width buffer skips rendering entirely, before the lock is
            // taken, so no tick or audio data is stored for that frame.
            if ((EffectBuffer.Height == 0) || (EffectBuffer.Width == 0))
            {
                // Fixes bug Issue #811
                return;
            }
            // Rendering holds the same lock as SetBuffer, so the buffer cannot be replaced while
            // an effect is drawing into it.
            lock (drawLock)
            {
                try
                {
                    EffectBuffer.AbsoluteTick = absoluteTick;
                    EffectBuffer.AudioData = audioEffectData;
                    CurrentEffectObj.Render(EffectBuffer);
                }
                catch (Exception ex)
                {
                    // Render failures are logged and swallowed, so one bad frame does not stop the
                    // caller's render loop.
                    LogUtils.Instance.SendErrorToRALLEREX(_logger, ex, $"Error rendering frame:{absoluteTick} with Buffer[{EffectBuffer.Width}|{EffectBuffer.Height}]+({CurrentEffectInfo.InternalName}");
                }
            }
        }

        public void Dispose()
        {
            // Clears the parameter cache before disposing effects; the instance is not usable
            // afterwards since the effect dictionary is empty.
            CacheEffectParameters = false;
            foreach (EffectBase e in effects.Values)
            {
                e.Dispose();
            }
            effects.Clear();
            EffectChanged = null;
            BufferChanged = null;
        }

        public void ResetParms()
        {
            CurrentEffectObj.ResetParms();
        }

        public void Restart()
        {
            CurrentEffectObj.ResetState(true);
            // Only the tick is reset; the timing window set by StartEffect stays as it was.
            EffectBuffer.AbsoluteTick = 0;
        }

        public void ReleaseResources()
        {
            foreach (EffectBase e in effects.Values)
            {
                e.ReleaseResources();
            }
        }

        public void SetEffectParms(EffectParms newEffectParms, int startTick, int endTick)
        {
            // A null spec is treated as the None effect, so the rest of the method never sees
            // null.
            newEffectParms ??= EffectFactory.EffectNone;
            var needsReset = true;
            // A segment counts as contiguous only when it starts exactly on the previous segment's
            // end tick; any gap or overlap clears the remembered pre-hold spec.
            if (lastEffectSpecEndTick == startTick)
            {
                // short circuit for holds so we can now edit them (so if the last value is the same as the cached value we need to force
                // a re-render...)
                if (newEffectParms.Effect.IsHold)
                {
                    // Remember the spec that preceded the hold so the segment after the hold can
                    // be compared against it.
                    cachedPreDuplicate = lastEffectSpec;
                }
                //first effect is a hold, second effect is a hold
                else if (lastEffectSpec.Effect.IsHold && cachedPreDuplicate != null)
                {
                    //if they aren't the same, then it needs a reset...
                    needsReset = !cachedPreDuplicate.Equals(newEffectParms);
                }
            }
            else
            {
                cachedPreDuplicate = null;
            }

            // Recorded before StartEffect so the next call compares against this segment even when
            // it is a hold.
            lastEffectSpec = newEffectParms;
            lastEffectSpecEndTick = endTick;
            StartEffect(newEffectParms.Effect, startTick, endTick, needsReset);

            //not 100% sure about this, there's an argument that these should be allowed to be set for holds...
            //but it would also be possible to say hold this effect and choose a new one that took 0ms, which
            //would have equal time, and would need to SELECT the first thing in the palette. easier to say that
            //a pallet and effect params don't matter for a hold, so it are never set or used...
            if (!newEffectParms.Effect.IsHold)
            {
                EffectBuffer.String2Palette(newEffectParms.PaletteString);
                CurrentEffectObj.String2Parms(newEffectParms.GetEffectParameters());
            }
        }

        public string Parms2String()
        {
            // The format is "effect:palette:p1,p2,..." and String2Parms splits it on ':' and ',';
            // a colon inside the palette or any parameter text breaks the round trip.
            return $"{CurrentEffectInfo}:{EffectBuffer.Palette2String()}:{string.Join(',', CurrentEffectObj.Parms2String())}";
        }
        
        public void String2Parms(string parmString, int startTick, int endTick)
        {
            string[] fields = parmString.Split(':');
            // Anything other than exactly three ':'-separated fields, or an unknown effect name,
            // throws instead of falling back to None.
            if (fields.Length == 3 && EffectCollection.Instance.EffectTypes.TryGetValue(fields[0], out EffectInfo effect))
            {
                StartEffect(effect, startTick, endTick);
                EffectBuffer.String2Palette(fields[1]);
                CurrentEffectObj.String2Parms(fields[2].Split(','));
            }
            else
            {
                throw new Exception("Invalid Effect String!");
            }
        }

        public void StartEffect(EffectInfo newEffectInfo, int startTick, int endTick, bool resetEffect=true)
        {
            // Reference comparison; ResetState receives whether the effect type actually changed.
            var newEffect = !(CurrentEffectInfo == newEffectInfo);
            if (!effects.TryGetValue(newEffectInfo.ToString(), out EffectBase value))
            {
                //can't find it, so we will use nothing....
                SetEffectAndInfoInternal(EffectCollection.Instance.NoneInfo, effects[EffectCollection.Instance.NoneInfo.ToString()]);
            }
            else
            {
                SetEffectAndInfoInternal(newEffectInfo, value);
            }
            EffectBuffer.SetTiming(startTick, endTick);

            if (resetEffect)
            {
                //resets the internal state of the effect, this might not work, since it doesn't matter if the eventual effect is the same,
                //we reset it in case we decide we are going back to the same effect with different timings....
                CurrentEffectObj.ResetState(newEffect);
            }
        }

        private void SetEffectAndInfoInternal(EffectInfo newEffectInfo, EffectBase newEffect)
        {
            // The outgoing effect's parameters are captured before CurrentEffectInfo and
            // CurrentEffectObj are replaced, keyed by its internal name; a later switch overwrites
            // the entry.
            if (cachedEffectParms != null)
            {
                EffectParms cachedParms = GetEffectParms();
                string id = cachedParms.Effect.InternalName;
                //unconditionally chache
                cachedEffectParms[id] = cachedParms;
            }

            CurrentEffectInfo = newEffectInfo;
            CurrentEffectObj = newEffect;

            // Raised on every switch, including re-selecting the same effect.
            OnEffectChanged(EventArgs.Empty);
        }

        private void OnBufferChanged(EventArgs e)
        {
            BufferChanged?.Invoke(this, e);
        }

        private void OnEffectChanged(EventArgs e)
        {
            EffectChanged?.Invoke(this, e);
        }

        
        // this is for remembering the state of effect parameters.  For example, with Snowflakes there are meaningful parameters
        //that set the composition of the design.  The "PointMotion" parameter just moves that design around.  Switching back and 
        //forth between effects resets the parameters and you lose that composition and have to reset it almost every time...
        public bool TryGetParms(string effectId, out EffectParms parms)
        {
            // Returns false whenever caching is off, so callers cannot tell an uncached effect
            // from disabled caching.
            if (cachedEffectParms == null || effectId == null)
            {
                parms = null;
                return false;
            }
            return cachedEffectParms.TryGetValue(effectId, out parms);
        }
    }  // public class EffectsAndBuffer

}
