using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

/// <summary>
/// Loaded image from file or bytes, or all frames of .gif animations.
/// </summary>
public sealed class ImageInfo: IDisposable {

	private readonly List<ImageWithDelay> images;
	private readonly IReadOnlyList<ImageWithDelay> readOnlyImages;
	private readonly byte[] bytes;


	private ImageInfo(byte[] bytes) {
		images= new List<ImageWithDelay>(1);
		readOnlyImages= images.AsReadOnly();
		this.bytes= bytes;
	}

	public IReadOnlyList<ImageWithDelay> ImageList => readOnlyImages;
	/// <summary>
	/// Total frame count for .gif, otherwise 1.
	/// </summary>
	public int FrameCount => ImageList.Count;
	/// <summary>
	/// Optional raw bytes used to create bitmap.
	/// </summary>
	public byte[] RawBytes => bytes;
	/// <summary>
	/// Quick property to get the first image, this is normally only one image.
	/// </summary>
	public SKBitmap? FirstImage => images.Count > 0 ? images[0].Bitmap : null;
	/// <summary>
	/// Length of one run of a .gif animation, the sum of its frame delays; zero for still images.
	/// </summary>
	public TimeSpan TotalTime { get; private set; }

	/// <summary>
	/// Load the given bytes into an SKBitmap
	/// </summary>
	internal static ImageInfo LoadBytes(byte[] bytes, int maxPixelDimension = 2048, int scaledImagedQuality = 70) {
		using var ms = new System.IO.MemoryStream(bytes);
		using var stream = new SKManagedStream(ms);
		using SKCodec codec = SKCodec.Create(stream);
		if (codec.EncodedFormat== SKEncodedImageFormat.Gif) {
			var frames = codec.FrameInfo;

			var result = new ImageInfo(bytes);
			for (int i = 0; i < frames.Length; i++) {
				// Frame duration is in milliseconds and becomes that frame's display delay.
				var delay = codec.FrameInfo[i].Duration;
				var imageInfo = new SKImageInfo(codec.Info.Width, codec.Info.Height);
				var bitmap = new SKBitmap(imageInfo);
				var targetPixelsPtr = bitmap.GetPixels();

				var options = new SKCodecOptions(i);
				// Each frame is decoded into its own full-canvas bitmap, indexed by frame number
				// through SKCodecOptions.
				codec.GetPixels(imageInfo, targetPixelsPtr, options);
				result.TotalTime += TimeSpan.FromMilliseconds(delay);
				result.images.Add(new ImageWithDelay(bitmap, TimeSpan.FromMilliseconds(delay)) { FinishTime = result.TotalTime });
				}
			return result;
			}

		//not an animation
		var original = SKBitmap.Decode(bytes);
		var max = Math.Max(original.Width, original.Height);
		// Images whose longer side is at most maxPixelDimension are kept as decoded, and RawBytes
		// stays the input bytes.
		if (max<= maxPixelDimension) {
			//just return the image not scaled
			return new ImageInfo(bytes) { images = { new ImageWithDelay(original, TimeSpan.MaxValue) } };
			}
		// Scaling keeps the aspect ratio, so the longer side lands on maxPixelDimension; a
		// 4096x3072 image at 2048 gives factor 0.5 and 2048x1536.
		var scaleFactor = (double)maxPixelDimension / max;

		var newInfo = original.Info;
		newInfo.Width = Convert.ToInt32(scaleFactor * original.Width);
		newInfo.Height = Convert.ToInt32(scaleFactor * original.Height);
		var scaleBitmap = new SKBitmap(newInfo);
		original.ScalePixels(scaleBitmap, SKFilterQuality.High);
		original.Dispose();

		using var scaledStream = new System.IO.MemoryStream();
		// The scaled bitmap is re-encoded in the source format at the given quality, or as PNG
		// where that format has no encoder, so RawBytes matches the bitmap actually held.
		if (!scaleBitmap.Encode(scaledStream, codec.EncodedFormat, scaledImagedQuality))
			scaleBitmap.Encode(scaledStream, SKEncodedImageFormat.Png, scaledImagedQuality);
		return new ImageInfo(scaledStream.ToArray()) { images = { new ImageWithDelay(scaleBitmap, TimeSpan.MaxValue) } };
		}

	/// <summary>
	/// Uses the default size limit and quality of LoadBytes.
	/// </summary>
	internal static async Task<ImageInfo> LoadFileAsync(string filepath) {
		byte[] bytes = await File.ReadAllBytesAsync(filepath);
		return LoadBytes(bytes);
		}

	internal static ImageInfo LoadFile(string filepath, int maxPixelDimension = 2048, int scaledImagedQuality = 70) {
		var bytes = File.ReadAllBytes(filepath);
		return LoadBytes(bytes, maxPixelDimension, scaledImagedQuality);
		}

	/// <summary>
	/// Dispose of all loaded images.
	/// </summary>
	public void Dispose() {
		// Errors during disposal are swallowed, so one failing bitmap stops the rest from being
		// released.
		try {
			foreach (var item in images) {
				item.Bitmap.Dispose();
				}
			}
		catch (Exception) { }
		}
	}
