/*
 * Extends a file-path parameter with a loaded image or animation and a way to step through its
 * frames. Whenever the path changes, OnValueChanged splits it into base name and extension and
 * clears lastFileName. The next CheckImage then loads the file through Global.ImageCache. Later
 * calls advance currentFrame from the effect time, so CurrentImage returns that frame's bitmap.
 */
using System;
using System.Globalization;
using ZenriVel.DotNetShared;
using SkiaSharp;

namespace ZenriVel.Sequence.MotionEffects;

public class ParmPictureFile(string label) : ParmFilePath(label)
{
	/// <summary>
	/// Path of the file that imageInfo was loaded for; null forces CheckImage to reload.
	/// </summary>
	private string? lastFileName;
	private ImageInfo? imageInfo;
	private int currentFrame;
	/// <summary>
	/// Either "0" or "0000", set in OnValueChanged; its length is also how many characters
	/// GetFileNumber strips from BaseName.
	/// </summary>
	private string numberFormat = "0";

	public string BaseName { get; private set; } = string.Empty;

	public string? FileExt { get; private set; }

	public bool IsDashOne { get; private set; }
	public bool IsFourZeros { get; private set; }

	/// <summary>
	/// Null until CheckImage has loaded a file, after ReleaseResources, or when currentFrame lies
	/// past FrameCount.
	/// </summary>
	public SKBitmap? CurrentImage => imageInfo == null || currentFrame >= imageInfo.FrameCount ? null : imageInfo.ImageList[currentFrame].Bitmap;

	public string GetFileNumber(int fileNumber)
	{
		// Replaces the trailing number: "img0000.png" with 12 gives "img" + "0012" + ".png", and
		// "shot-1.png" (format "0") with 3 gives "shot-" + "3" + ".png".
		return this.BaseName[..^this.numberFormat.Length] + fileNumber.ToString(this.numberFormat, CultureInfo.InvariantCulture) + this.FileExt;
	}

	/// <summary>
	/// Returns true when the frame to draw has changed, either on a newly loaded file or when
	/// effectTime moves an animation to another frame.
	/// </summary>
	public bool CheckImage(int effectTime, CancellationToken cancellationToken)
	{
		if (string.IsNullOrEmpty(this.Value))
		{
			this.ReleaseResources();
			return false;
		}

		// check for a new file
		if (!this.Value.Equals(this.lastFileName, StringComparison.Ordinal))
		{
			this.imageInfo = Global.ImageCache.GetFile(this.Value, cancellationToken, 2048);
			this.lastFileName = this.Value;
			this.ResetState();
			return true;
		}

		// handle old file basic state
		if (this.imageInfo == null || this.imageInfo.FrameCount <= 1)
		{
			return false;
		}

		// Wraps effectTime into one loop of the animation; for a 300 ms total, 650 ms becomes 50
		// ms.
		var animeTotalTime = Convert.ToInt32(this.imageInfo.TotalTime.TotalMilliseconds);

		if (animeTotalTime <= 0)
		{
			return false;
		}

		var animeTime = effectTime % animeTotalTime;

		// this check should improve performance and ensure that the 'frame changed' flag is returned when the animation loops
		var lastFrameIndex = this.currentFrame;
		// The while loop below only moves forward, so when the wrapped time falls at or before the
		// previous frame's finish, the search restarts from frame 0. Example: frames finish at
		// 100, 200 and 300 ms, with currentFrame 2 and animeTime 50. The frame resets to 0, the
		// loop stops there, and the method returns true because 2 differs from 0.
		if (this.currentFrame > 0 && animeTime <= this.imageInfo.ImageList[this.currentFrame - 1].FinishTime.TotalMilliseconds)
		{
			this.currentFrame = 0;
		}

		// Advances to the first frame whose finish time is at or after animeTime.
		while (animeTime > this.imageInfo.ImageList[this.currentFrame].FinishTime.TotalMilliseconds)
		{
			this.currentFrame++;
		}

		return lastFrameIndex != this.currentFrame;
	}

	public void ResetState()
	{
		this.currentFrame = 0;
	}

	public void ReleaseResources()
	{
		this.imageInfo = null;
		this.lastFileName = null;
	}

	protected override void OnValueChanged(EventArgs e)
	{
		var s = this.Value ?? string.Empty;
		this.FileExt = Path.GetExtension(s);
		// Strips the extension, so "clip0000.png" yields BaseName "clip0000" and FileExt ".png";
		// with no extension, FileExt is empty and BaseName is the whole path.
		this.BaseName = s[..^this.FileExt.Length];
		this.IsDashOne = this.BaseName.EndsWith("-1", StringComparison.Ordinal);
		this.IsFourZeros = this.BaseName.EndsWith("0000", StringComparison.Ordinal);
		this.numberFormat = this.IsFourZeros ? "0000" : "0";
		// Clearing lastFileName makes the next CheckImage load the new path and reset to frame 0.
		this.lastFileName = null;

		base.OnValueChanged(e);
	}
}
