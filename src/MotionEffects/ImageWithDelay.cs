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
		}
	}
