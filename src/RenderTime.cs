/*
 * Tracks an effect's place in a sequence in ticks. StartTick and a private end tick bound the
 * effect, and AbsoluteTick is the current sequence tick. Millisecond values multiply ticks by
 * EffectConstants.TimerMilliseconds. TimeRatio is recomputed only when AbsoluteTick is set, so
 * after changing the range, set AbsoluteTick again.
 */
namespace ZenriVel.Sequence
{
    public class RenderTime : IRenderTime
    {
        private int absoluteTick;
        private int endTick;

        public RenderTime(int width, int height)
        {
            FullWidth = width;
            FullHeight = height; 
        }

        public int EffectTime => EffectTick * EffectConstants.TimerMilliseconds;

        public int SequenceTime => AbsoluteTick * EffectConstants.TimerMilliseconds;

        public int ExpectedTicks
        {
            get => endTick - StartTick;
            // Keeps StartTick and moves the end, so set the start first.
            set => endTick = StartTick + value;
        }

        public int StartTick { get; private set; }

        public int AbsoluteTick
        {
            get => absoluteTick;
            set
            {
                absoluteTick = value;
                long totalTicks = ExpectedTicks;
                // The current tick counts as done. With start 100, 10 expected ticks and
                // AbsoluteTick 104, the ratio is 5/10 = 0.5, and tick 109 or later gives 1. It is
                // 0 when the range is empty or AbsoluteTick is negative.
                TimeRatio = (totalTicks > 0 && absoluteTick >= 0) ? Math.Min(1.0d, (EffectTick + 1.0d) / totalTicks) : 0.0d;
            }
        }

        public IAudioEffectData? AudioData { get; set; }

        /// <summary>
        /// 0 when no audio data is attached.
        /// </summary>
        public float CurrentAudioPower => AudioData == null ? 0 : this.AudioData.GetAudioPower(SequenceTime);

        public int EffectDuration => ExpectedTicks * EffectConstants.TimerMilliseconds;

        private int EffectTick => absoluteTick - StartTick;
        public double TimeRatio { get; private set; }
        public int FullWidth { get;}
        public int FullHeight { get;}

        public void SetTickRange(int timerStartTick, int timerEndTick)
        {
            // A negative end keeps the current length and moves it to start at the new tick.
            if(timerEndTick < 0)
            {
                var expTicks = this.ExpectedTicks;
                this.StartTick = timerStartTick;
                this.endTick = timerStartTick + expTicks;
            }
            else
            {
                this.StartTick = timerStartTick;
                this.endTick = timerEndTick;
            }
        }

        public void Restart() => AbsoluteTick = StartTick;
    }
}
