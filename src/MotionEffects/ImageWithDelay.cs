using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects {
	/// <summary>
	/// One decoded bitmap paired with how long it is shown; still images use TimeSpan.MaxValue.
	/// </summary>
	public class ImageWithDelay {
		public ImageWithDelay(SKBitmap bitmap, TimeSpan animationDelay) {
			Bitmap = bitmap;
			AnimationDelay = animationDelay;
			}
		public SKBitmap Bitmap { get; init; }
		public TimeSpan AnimationDelay { get; init; }
		/// <summary>
		/// When this frame ends within one run of the animation: its own delay plus those before it.
		/// </summary>
		public TimeSpan FinishTime { get; init; }
		}
	}
